/*
 * Binds a moving obstacle to a scene object. One frame after Start it builds a DynamicBlock from
 * the inspector ID, half sizes and two marker transforms, then registers it with the World. From
 * then on, each Update moves the object to the position the block returns for the elapsed time.
 */
using UnityEngine;
using System.Collections;
using Horizon.PathFinding;
using Vector3 = Horizon.PathFinding.Vector3;

public class DynimicBlocks : MonoBehaviour {

   public int  dynimicBlockID;

   private DynamicBlock dynamicBlock;

   public float halfLength;
   public float halfWidth;

   public Transform pos1;

   public Transform pos2;

	// Use this for initialization
	void Start () {

        StartCoroutine(StartCor());

	}

   IEnumerator StartCor()
    {
        // Until this frame has passed, dynamicBlock is null and Update does nothing.
        yield return 0;
        dynamicBlock = new DynamicBlock();

        BlockData data = new BlockData();
        data.id = dynimicBlockID;
        data.position = new Vector3(transform.position.x,transform.position.y,transform.position.z);
        data.halfWidth = halfWidth;
        data.halfLength = halfLength;
        dynamicBlock.Init(data);


        Vector3 p1 = Vector3.Create();
        p1.x = pos1.position.x;
        p1.y = pos1.position.y;
        p1.z = pos1.position.z;

        Vector3 p2 = Vector3.Create();
        p2.x = pos2.position.x;
        p2.y = pos2.position.y;
        p2.z = pos2.position.z;

        // The marker positions are copied once here, so moving pos1 or pos2 later does not change
        // the block.
        dynamicBlock.InitPos(p1, p2);

        // World skips an ID that is already registered, yet this block still moves the object in
        // Update.
        World.GetInstance().AddBlock(dynamicBlock);
    }
	
	// Update is called once per frame
	void Update () {

        if (dynamicBlock != null)
        {
            Vector3 p=dynamicBlock.Update(Time.deltaTime);

            transform.position = new UnityEngine.Vector3(p.x,p.y,p.z);
        }
	}
}
