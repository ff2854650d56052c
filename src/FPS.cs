/*
 * Shows on screen the frame rate averaged over roughly one-second and ten-second real-time
 * windows, plus the NavMeshMove.count value gathered since the previous frame. Start also sets the
 * target frame rate to 30.
 */
using UnityEngine;

using Horizon.PathFinding;

public class FPS : MonoBehaviour {
	
	public  float updateInterval = 1.0f;
    public float updateInterval10 = 10f;
    private double lastInterval;
    private double lastInterval10;
    private int frames = 0;
    private int frames10 = 0;
	private float fps;
    private float fps10;

    private int countTemp;

    private int count;

	// Use this for initialization
	void Start () {
        Application.targetFrameRate = 30;
		lastInterval = Time.realtimeSinceStartup;
        lastInterval10 = lastInterval;

		frames = 0;
        frames10 = 0;
	}

	void OnGUI()
	{
		GUILayout.Label(" " + fps.ToString("f2"));
        GUILayout.Label(" " + fps10.ToString("f2"));
        GUILayout.Label("gameobject finding path count : " + count);
    }

	void Update()
	{

        // Moves the static counter into count and zeroes it, so count shows only what was added
        // since the last frame.
        countTemp +=NavMeshMove.count;
        NavMeshMove.count = 0;

        count = countTemp;
        countTemp = 0;

		++frames;

		float timeNow = Time.realtimeSinceStartup;
		
		if( timeNow > lastInterval + updateInterval)
		{
			// Example: 31 frames over 1.02 s gives 30.39. The window closes on the first frame
			// past the interval, so it runs slightly longer than updateInterval.
			fps =(float)( frames / (timeNow - lastInterval));
			frames = 0;
			lastInterval = timeNow;
		}

        ++frames10;

        float timeNow10 = Time.realtimeSinceStartup;

        if (timeNow10 > lastInterval10 + updateInterval10)
        {
            fps10 = (float)(frames10 / (timeNow10 - lastInterval10));
            frames10 = 0;
            lastInterval10 = timeNow10;
        }
    }
}
