// Stand-in for Microsoft.Xna.Framework.Net (XNA 4.0), which MonoGame 3.8.3 lacks: imported by the game, no type used.
namespace Microsoft.Xna.Framework.Net
{
}
