/*
 * Holds a rectangular obstacle: its id, centre position and half extents along x and z, plus
 * protected slots that subclasses fill with the four corner positions, the grid under each corner,
 * each corner's index pair in that grid and the cells the block covers. Init must run before use,
 * since it copies the values from a BlockData and creates the index pairs and corner vectors;
 * OnDestory clears those corner vectors.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
namespace Horizon.PathFinding
{
    public class Block
    {
        public int id;
        public Vector3 position;
        public float halfWidth;
        public float halfLength;

        protected Grid _leftTopGrid;
        protected Grid _rightTopGrid;
        protected Grid _rightBottomGrid;
        protected Grid _leftBottomGrid;

        protected float _leftSide;
        protected float _rightSide;
        protected float _topSide;
        protected float _bottomSide;

        protected Grid.IndexPair _leftTopIndexPair;
        protected Grid.IndexPair _leftBottomIndexPair;
        protected Grid.IndexPair _rightTopIndexPair;
        protected Grid.IndexPair _rightBottomIndexPair;
        public Block()
        {

        }
        public void Init(BlockData data)
        {
            position = data.position;
            id = data.id;
            halfWidth = data.halfWidth;
            halfLength = data.halfLength;
            _leftTopIndexPair = new Grid.IndexPair();
            _leftBottomIndexPair = new Grid.IndexPair();
            _rightTopIndexPair = new Grid.IndexPair();
            _rightBottomIndexPair = new Grid.IndexPair();
            // The corner fields are reassigned here, replacing the vectors built by their field
            // initialisers, and OnDestory clears whichever ones Init left.
            _leftTopPos = Vector3.Create();
            _rightTopPos = Vector3.Create();
            _rightBottomPos = Vector3.Create();
            _leftBottomPos = Vector3.Create();
        }

        public virtual void OnDestory() 
        {
            _leftTopPos.Clear();
            _rightTopPos.Clear();
            _rightBottomPos.Clear();
            _leftBottomPos.Clear();
        }

        protected Vector3 _leftTopPos = new Vector3();
        protected Vector3 _rightTopPos = new Vector3();
        protected Vector3 _rightBottomPos = new Vector3();
        protected Vector3 _leftBottomPos = new Vector3();

        /// <summary>
        /// Cells currently covered by the block; DynamicBlock adds and removes entries as it moves.
        /// </summary>
        protected List<Cell> _list = new List<Cell>();
    }
    public class BlockData
    {
        public int id;
        public Vector3 position;
        public float halfWidth;
        public float halfLength;
    }
}
