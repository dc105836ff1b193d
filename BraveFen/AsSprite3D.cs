/*
 * Builds a flat textured quad in 3D space and draws it through the shared BasicEffect. Either
 * constructor places four corner vertices around the origin and uploads them to a vertex buffer.
 * Draw then sets the effect's alpha, texture, world, view and projection and issues one
 * two-triangle strip. Position, rotation, scale and alpha are public fields read on every Draw, so
 * changes show on the next draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace BraveFen
{
    public class AsSprite3D
    {
        public VertexBuffer vertexBuffer;
        /// <summary>
        /// Copied into vertexBuffer by SetData at construction; later edits to this array change
        /// nothing on screen unless SetData is called again.
        /// </summary>
        public VertexPositionTexture[] vertices;
        public Texture2D texture;
        public Vector3 pos;
        public Vector3 rot;
        public Vector3 scale = Vector3.One;
        public float alpha = 1.0f;
        public Rectangle sourceRectangle;

        public AsSprite3D(string assetName)
        {
            // The quad takes the texture's pixel size as its size in world units, so a 64x32
            // texture gives corners at x = ±32 and y = ±16.
            this.texture = BraveFen.game.Content.Load<Texture2D>(assetName);

            // Create the vertex buffer.
            vertexBuffer = new VertexBuffer(
                BraveFen.game.GraphicsDevice,
                typeof(VertexPositionTexture),
                4,
                BufferUsage.None);

            // Fill the vertex buffer with triangle vertices.
            // Our triangle is centered on the origin.
            vertices = new VertexPositionTexture[4];
            // Corners run top-left, top-right, bottom-left, bottom-right, so the strip forms
            // triangles 0-1-2 and 1-2-3; texture V grows downward while Y grows upward, so the
            // image appears upright.
            vertices[0] =
                new VertexPositionTexture(
                    new Vector3(-texture.Width / 2f, texture.Height / 2f, 0),
                    new Vector2(0, 0));
            vertices[1] =
                new VertexPositionTexture(
                    new Vector3(texture.Width / 2f, texture.Height / 2f, 0),
                    new Vector2(1, 0));
            vertices[2] =
                new VertexPositionTexture(
                    new Vector3(-texture.Width / 2f, -texture.Height / 2f, 0),
                    new Vector2(0, 1));
            vertices[3] =
                new VertexPositionTexture(
                    new Vector3(texture.Width / 2f, -texture.Height / 2f, 0),
                    new Vector2(1, 1));

            vertexBuffer.SetData<VertexPositionTexture>(vertices);
        }

        /***	テクスチャ使用せずにspriteを作る	***/
        public AsSprite3D(int width, int height)
        {
            // Create the vertex buffer.
            vertexBuffer = new VertexBuffer(
                BraveFen.game.GraphicsDevice,
                typeof(VertexPositionTexture),
                4,
                BufferUsage.None);

            // Fill the vertex buffer with triangle vertices.
            // Our triangle is centered on the origin.
            vertices = new VertexPositionTexture[4];
            // Same corner layout as the texture constructor; texture stays null here, which makes
            // Draw turn texturing off.
            vertices[0] =
                new VertexPositionTexture(
                    new Vector3(-width / 2f, height / 2f, 0),
                    new Vector2(0, 0));
            vertices[1] =
                new VertexPositionTexture(
                    new Vector3(width / 2f, height / 2f, 0),
                    new Vector2(1, 0));
            vertices[2] =
                new VertexPositionTexture(
                    new Vector3(-width / 2f, -height / 2f, 0),
                    new Vector2(0, 1));
            vertices[3] =
                new VertexPositionTexture(
                    new Vector3(width / 2f, -height / 2f, 0),
                    new Vector2(1, 1));

            vertexBuffer.SetData<VertexPositionTexture>(vertices);
        }

        public void Draw(AsCamera camera)
        {
            // Forwards the view and projection matrices the camera returns at the moment of the
            // call.
            this.Draw(camera.ViewMatrix(), camera.ProjectionMatrix());
        }
        public void Draw(Matrix view, Matrix projection)
        {
            // basicEffect is shared, so every setting this draw depends on is written here,
            // replacing whatever the previous user of the effect left behind.
            BraveFen.basicEffect.Alpha = this.alpha;
            BraveFen.basicEffect.VertexColorEnabled = false;

            if (texture != null)
            {
                BraveFen.basicEffect.TextureEnabled = true;
                BraveFen.basicEffect.Texture = this.texture;
            }
            else
            {
                BraveFen.basicEffect.TextureEnabled = false;
                BraveFen.basicEffect.Texture = null;
            }

            BraveFen.spriteBatch.Begin();

            BraveFen.game.GraphicsDevice.SetVertexBuffer(vertexBuffer);

            // With XNA's row-vector matrices the product applies scale first, then yaw about Y,
            // pitch about X and roll about Z, then translation, so the quad scales and turns about
            // its own center before moving to pos.
            Matrix world = Matrix.CreateScale(scale) *
                           Matrix.CreateFromYawPitchRoll(rot.Y, rot.X, rot.Z) *
                           Matrix.CreateTranslation(pos);

            //Draw the triangle
            BraveFen.basicEffect.World = world;
            BraveFen.basicEffect.View = view;
            BraveFen.basicEffect.Projection = projection;

            foreach (EffectPass pass in BraveFen.basicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();

                // Draws two triangles from the strip starting at vertex 0, which uses all four
                // bound vertices.
                BraveFen.game.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
            }

            BraveFen.spriteBatch.End();
        }
    }
}
