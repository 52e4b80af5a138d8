using RoR2;
using RoR2.Networking;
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
