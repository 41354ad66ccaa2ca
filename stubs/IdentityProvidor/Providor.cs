// Stand-in for the outside IdentityProvidor.dll that AppEnvironment loads to decide premium mode.
// This assembly carries no strong-name key, so its public key token never equals the authorised
// one and premium mode is never granted through it.
namespace IdentityProvidor
{
    /// <summary>
    /// The class AppEnvironment creates to check that the component is present.
    /// </summary>
    public class Providor
    {
    }
}
