using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Communication.Models
{
    /// <summary>
    /// A TST lock as the lock commands address it.
    /// </summary>
    public sealed class TstLock
    {
        public int Number { get; set; }

        public DynamicPropertyBase SelectedType { get; set; }

        public DynamicPropertyBase MacAddress { get; set; }

        public PasswordModel PasswordModel { get; set; } = new PasswordModel();
    }
}
