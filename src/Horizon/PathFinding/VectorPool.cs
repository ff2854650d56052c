/*
 * Process-wide pool of Horizon Vector3 objects. Creating the first instance fills a static list
 * with 2000 vectors. Pop resets the front vector with Init and hands it out, first adding a fresh
 * one if the list is empty. Push resets a vector and appends it. Both lock the list.
 */
using System.Collections.Generic;

namespace Horizon.PathFinding
{
	public class VectorPool
	{
		static List<Vector3> vectorPool;

		private static VectorPool _instance;

		private VectorPool()
		{
			if(vectorPool==null)
			{
				vectorPool=new List<Vector3>();

				for(int i=0;i<2000;++i)
				{
					vectorPool.Add(new Vector3());
				}

			}
		}

		public static VectorPool GetInstance()
		{
			if(_instance==null)
			{
				_instance = new VectorPool();
			}
			return _instance;
		}

		int index=0;
		public Vector3 Pop()
		{
			lock(vectorPool)
			{
				if(vectorPool.Count==0)
				{
					index++;
					vectorPool.Add(new Vector3());
				}
				Vector3 v=vectorPool[0];
				v.Init();
				vectorPool.RemoveAt(0);
				return v;
			}
		}

		public void Push(Vector3 vector)
		{
			lock(vectorPool)
			{
				vector.Init();
				vectorPool.Add(vector);
			}

		}
	}
}
