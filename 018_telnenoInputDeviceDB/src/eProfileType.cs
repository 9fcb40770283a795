/*
 * Lists profile kinds, numbered in declaration order: Custom is 0 and Test is 3.
 */
#pragma warning disable CS0618

namespace telneno.InputDeviceDB
{
	public enum eProfileType
	{
		Custom,
		Template,
		Tutorial,
		Test
	}
}
