/*
 * Pairs a numeric Type with a Name; both start at 0 and null.
 */
using System;

namespace telneno.InputDeviceDB
{
	public class TriggerAction
	{    
		public int Type{ get; set; }
		public string Name{ get; set; }
		public TriggerAction()
		{
			
		}		
	}
}
