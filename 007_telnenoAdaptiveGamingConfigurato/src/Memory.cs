/*
 * Keeps static state that outlives any one view: the profile chosen for each group, and targets
 * for restoring the scroll position. Clear and ClearProfilesList reset separate parts of it.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using telneno.InputDeviceDB;

namespace telneno.AdaptiveGamingConfigurator
{
    public class Memory
    {
        public static Dictionary<ProfileGroup, Profile> ProfileEffectSelecteds { get; set; } = [];

        /// <summary>
        /// Null means no saved offset; only ClearProfilesList resets it.
        /// </summary>
        public static double? ScrollListProfiles { get; set; }
        public static ProfileEffect ScrollToEffect { get; set; }
        public static ProfileGroup ScrollToGroup { get; set; }
        /// <summary>
        /// Neither reset method touches this flag, so it keeps its last value.
        /// </summary>
        public static bool ScrollToGroupTop { get; set; }
        public static Expander ScrollToExpand { get; set; }
        public static Label ScrollToLabel { get; set; }

        public static void Clear()
        {
            ProfileEffectSelecteds.Clear();
            ScrollToEffect = null;
            ScrollToGroup = null;
            ScrollToExpand = null;
            ScrollToLabel = null;
        }

        public static void ClearProfilesList()
        {
            ScrollListProfiles = null;
        }
    }
}
