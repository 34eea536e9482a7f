// Stand-in for Configurator.Shared.Helpers (outside library): the key codes the protocol ends its lines with.
namespace Configurator.Shared.Helpers
{
    public enum KeyCode : byte
    {
        Enter = 13
    }
}
