/*
 * Buff definition whose isElite property always returns true.
 */
using RoR2;
using UnityEngine;

namespace CRClassModule
{
	public class SpecialEliteBuff : BuffDef
	{
		public bool isElite
		{
			get
			{
				return true;
			}
		}
	}
}
