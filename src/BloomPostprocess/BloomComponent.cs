using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ArcLancer;

namespace BloomPostprocess
{
    /// <summary>
    /// Draws the frame into a render target of its own, then puts it on the screen inside Main.screenSize
    /// with a glow around its bright parts, made with SpriteBatch, blend states and smaller render targets
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        public BloomSettings Settings = BloomSettings.PresetSettings[0];
        SpriteBatch batch;
        RenderTarget2D sceneTarget;
        RenderTarget2D brightTarget;
        RenderTarget2D blurTarget;
        Texture2D pixel;
        bool isDrawing;
        static readonly BlendState subtract = new BlendState
        {
            ColorBlendFunction = BlendFunction.ReverseSubtract,
            ColorSourceBlend = Blend.One,
            ColorDestinationBlend = Blend.One,
        };

        public BloomComponent(Game game)
            : base(game)
        {
        }

        protected override void LoadContent()
        {
            batch = new SpriteBatch(GraphicsDevice);
            sceneTarget = new RenderTarget2D(GraphicsDevice, 800, 600, false, SurfaceFormat.Color, DepthFormat.Depth24);
            brightTarget = new RenderTarget2D(GraphicsDevice, 200, 150);
            blurTarget = new RenderTarget2D(GraphicsDevice, 50, 38);
            pixel = new Texture2D(GraphicsDevice, 1, 1);
            pixel.SetData(new Color[] { Color.White });
        }

        public void BeginDraw()
        {
            if (Visible)
            {
                GraphicsDevice.SetRenderTarget(sceneTarget);
                isDrawing = true;
            }
        }

        public override void Draw(GameTime gametime)
        {
            if (!isDrawing)
            {
                return;
            }
            isDrawing = false;

            // Keep only what is brighter than the threshold, at a quarter of the size
            Copy(sceneTarget, brightTarget);
            batch.Begin(SpriteSortMode.Deferred, subtract);
            batch.Draw(pixel, brightTarget.Bounds, new Color(new Vector3(Settings.bloomThreshold)));
            batch.End();

            // Shrinking and stretching back with linear filtering blurs it
            Copy(brightTarget, blurTarget);

            GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Clear(Color.Black);
            batch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, null, null);
            batch.Draw(sceneTarget, Main.screenSize, Color.White);
            batch.End();
            batch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, null, null);
            batch.Draw(blurTarget, Main.screenSize, Color.White * Settings.bloomIntensity);
            batch.End();
        }

        void Copy(RenderTarget2D source, RenderTarget2D destination)
        {
            GraphicsDevice.SetRenderTarget(destination);
            GraphicsDevice.Clear(Color.Black);
            batch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, null, null);
            batch.Draw(source, destination.Bounds, Color.White);
            batch.End();
        }
    }
}
