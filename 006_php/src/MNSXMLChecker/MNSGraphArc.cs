/*
 * Holds an arc between two integer node numbers and an exclusive flag; the constructor sets all
 * three, and the class itself only reads them back through the getters.
 */
using System;

namespace com.rennefen.mns.formatchecker
{
	public class MNSGraphArc : java.lang.Object
	{
		public MNSGraphArc(int node1, int node2, bool exclusive)
		{
			this.node1 = node1;
			this.node2 = node2;
			this.exclusive = exclusive;
		}

		public virtual int getNode2()
		{
			return node2;
		}

		public virtual int getNode1()
		{
			return node1;
		}

		public virtual bool isExclusive()
		{
			return exclusive;
		}

		protected internal int node1;
		protected internal int node2;
		protected internal bool exclusive;
	}
}
