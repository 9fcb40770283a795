/*
 * Static helpers: one strips file-name-invalid characters and caps the length, the other raises a
 * shared event once a delay ends.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.IO;

using static telneno.AdaptiveGamingConfigurator.PopMapping;

namespace telneno.AdaptiveGamingConfigurator
{
	public static class Tools
    {
		//Used for disk save of Name. Avoid invalid character |<>:"*?\/
		public static String TrimProfileName(string sValue, int nMax=50)
		{
			if (string.IsNullOrWhiteSpace(sValue))
				return string.Empty;
			// For "a:b?c", splitting on the invalid characters and concatenating gives "abc"; Take
			// then keeps at most nMax characters.
			return new string((String.Concat(sValue.Split(Path.GetInvalidFileNameChars()))).Take(nMax).ToArray());
		}

		public static event EventHandler<EventInputArgs> TimerDoneEvent;
		/// <summary>
		/// The caller gets control back at the await; subscribers receive a null sender.
		/// </summary>
		public static async void StartTimer(int nDuration_ms)
        {
			await Task.Delay(nDuration_ms);
            TimerDoneEvent?.Invoke(null, new EventInputArgs() { });
        }
    }
}
