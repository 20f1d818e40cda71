using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content.Pipeline;

namespace TEA
{
	public class Sky
	{
        private Model skyModel;																// Model of the sky
        private Texture skyTexture;																// Texture of sky
        /// <summary>
        /// Fields must be read in the order the content writer stored them: model, then texture.
        /// </summary>
        internal Sky(ContentReader input)
        {
            skyModel = input.ReadObject<Model>();
            skyTexture = input.ReadObject<Texture>();
        }
        public void Draw(Matrix view,Matrix projection)
		{
			// Render a model object. Similar to XNA 4.0
			// only difference is, we don't want the backgrounds
			// to always face the camera.
			foreach ( ModelMesh msh in skyModel.Meshes)
			{
				foreach (Effect eff in msh.Effects)
				{
					// No world matrix is applied, so the mesh is drawn in its own model
					// coordinates. Each effect must expose parameters named WorldViewProj and
					// Texture.
					eff.Parameters["WorldViewProj"].SetValue(view*projection);
					eff.Parameters["Texture"].SetValue(skyTexture);
				}
				msh.Draw();
			}
		}
	}

    public class SkyReader : ContentTypeReader<Sky>                 // Reads a Sky built by a Content Project
    {
        /// <summary>
        /// existingInstance is ignored, so every read builds a new Sky.
        /// </summary>
        protected override Sky Read(ContentReader input, Sky existingInstance)
        {
            return (new Sky(input));
        }
    }
}
