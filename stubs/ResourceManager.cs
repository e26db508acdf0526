// Stand-in for ThirdPartyNinjas.XnaUtility's ResourceManager, an outside library that cannot be
// had here. The game only names the type (DebugMenu's parameters); it holds nothing.
namespace ThirdPartyNinjas.XnaUtility
{
    public class ResourceManager
    {
    }
}
