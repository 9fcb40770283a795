using Dev.Base;

namespace telneno.MUpdater
{
    /// <summary>
    /// Lets the updater run unless the machine-wide registry value disables it (a nonzero number).
    /// </summary>
    public class RegistryUpdaterEnabler
    {
        private readonly string m_sRegPath;
        private readonly string m_sRegValue;

        public RegistryUpdaterEnabler(string sRegPath, string sRegValue)
        {
            m_sRegPath = sRegPath;
            m_sRegValue = sRegValue;
        }

        public bool IsEnabled
        {
            get { return MConvert.ToInt(MRegistry.GetLocalMachineRegistryValue(m_sRegPath, m_sRegValue)) == 0; }
        }
    }
}
