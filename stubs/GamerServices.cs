// Stand-in for Microsoft.Xna.Framework.GamerServices (XNA 4.0), which MonoGame 3.8.3 lacks.
// No marketplace or sign-in service exists here: the game is always in trial (unpaid) mode unless a test's
// own call sets SimulateTrialMode to false; ShowMarketplace and ShowSignIn buy and sign in nothing.
namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        public static bool SimulateTrialMode = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        public static bool IsVisible
        {
            get { return false; }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
