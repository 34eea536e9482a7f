using System;

namespace UI.Core.Communication
{
    [Flags]
    public enum FwHwFeaturesFlag : ulong
    {
        BTManagementCmds = 1
    }

    /// <summary>
    /// Feature bits the device reports in its info (key 12).
    /// </summary>
    public sealed class FwHwFeatures
    {
        private ulong _flags;

        public void Set(ulong flags) => _flags = flags;

        public bool HasFeature(FwHwFeaturesFlag flag) => (_flags & (ulong)flag) == (ulong)flag;
    }
}
