// Stand-in for Microsoft.Xna.Framework.Content.Pipeline, which the MonoGame runtime lacks: imported by Sky.cs, no type used.
namespace Microsoft.Xna.Framework.Content.Pipeline
{
}
