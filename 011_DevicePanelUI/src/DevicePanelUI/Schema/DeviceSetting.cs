using System;

namespace DevicePanelUI.Schema
{
	/// <summary>
	/// One setting of a configured device as the panel edits it: its own value, or the default
	/// configuration's when UseDefault is set.
	/// </summary>
	public class DeviceSetting<T>
	{
		public DeviceSetting(T value, bool bUseDefault)
		{
			this.Value = value;
			this.UseDefault = bUseDefault;
		}

		public T Value { get; private set; }

		public bool UseDefault { get; private set; }
	}
}
