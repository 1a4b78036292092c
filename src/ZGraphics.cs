/*
 * Batches colored, textured triangles in CPU-side arrays and draws them with one indexed call per
 * effect pass. Each Add method appends vertices and indices after the current counts; AddLine and
 * AddRing build on AddBox, while AddCircle writes its own fan. Draw uploads the used part of the
 * arrays, scissors to the screen range and hands both ranges to the effect; Reset must run before
 * the next frame's adds, or the old shapes are drawn again. Totals beyond the maxVerts and maxIdxs
 * given to the constructor make the array writes throw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Zombiez
{
    class ZGraphics
    {
        // vertex and index buffers
        VertexBuffer vertb;
        /// <summary>
        /// CPU copies filled by the Add methods; vertCount and idxCount mark how much of each is in
        /// use and where the next shape is written.
        /// </summary>
        VertexPositionColorTexture[] verts;
        IndexBuffer idxb;
        int[] idxs;

        // buffer ptrs
        int vertCount, idxCount;

        // clip ranges
        public Vector3 screenMin, screenMax;
        /// <summary>
        /// The worldMin to worldMax range maps linearly onto screenMin to screenMax in clip space,
        /// axis by axis. WorldToClip, ClipToWorld and Draw all use this pairing, and a zero-size
        /// range on X or Y gives infinite or NaN coordinates.
        /// </summary>
        public Vector3 worldMin, worldMax;

        /// <summary>
        /// Draw uses this when it is given no texture; it is not created here, so callers assign
        /// it.
        /// </summary>
        static public Texture2D defaultTexture = null;
        // Stands for XNA 3.1's null depth buffer: while it is set, Draw does no depth test.
        static public readonly DepthStencilState noDepthBuffer = new DepthStencilState { DepthBufferEnable = false };
        /// <summary>
        /// Culling is off, so boxes and fans draw whatever their winding, and the scissor test
        /// keeps drawing inside the screen range.
        /// </summary>
        static readonly RasterizerState scissorNoCull = new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true };

        public ZGraphics(GraphicsDevice device, int maxVerts, int maxIdxs)
        {
            screenMin = new Vector3(-1, -1, 1);
            screenMax = new Vector3(1, 1, 0);
            worldMin = new Vector3(-1, -1, 1);
            worldMax = new Vector3(1, 1, 0);

            // Create our vertex buffer and declaration
            vertb = new VertexBuffer(device, typeof(VertexPositionColorTexture), maxVerts, BufferUsage.WriteOnly);
            verts = new VertexPositionColorTexture[maxVerts];

            // Create our index buffer
            idxb = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, maxIdxs, BufferUsage.WriteOnly);
            idxs = new int[maxIdxs];

            // We start with nothing
            vertCount = 0;
            idxCount = 0;
        }


        public Vector2 WorldToClip(Vector2 p)
        {
            Vector3 p2 = new Vector3(p.X, p.Y, 0);
            // Example: world (0,0) to (100,50) mapped onto clip (-1,-1) to (1,1) sends p=(50,25)
            // to (0,0).
            Vector3 v = (p2 - worldMin) / (worldMax - worldMin) * (screenMax - screenMin) + screenMin;
            return new Vector2(v.X, v.Y);
        }
        public Vector2 WorldToScreen(Vector2 p, int screenWidth, int screenHeight)
        {
            // Clip -1..1 becomes 0..1, then Y is flipped because pixel rows grow downward: clip
            // (0.5,0.5) on 800x600 gives (600,150).
            Vector2 v = 0.5f * (WorldToClip(p) + Vector2.One);
            v.X *= screenWidth;
            v.Y = (1.0f - v.Y) * screenHeight;
            return v;
        }
        public Vector2 ClipToWorld(Vector2 p)
        {
            Vector3 p2 = new Vector3(p.X, p.Y, 0);
            Vector3 v = (p2 - screenMin) / (screenMax-screenMin) * (worldMax - worldMin) + worldMin;
            return new Vector2(v.X, v.Y);
        }
        public void AddBox(Vector2 p, Vector2 u, Vector2 v, Vector2 offset, float z, Color color, Vector2 uvMin, Vector2 uvMax)
        {
            // u and v are half-extents, and the box spans o to o+2u+2v, so offset (0,0) centers it
            // on p and offset (1,1) puts its first corner at p.
            Vector2 o = p - u * (1.0f - offset.X) - v * (1.0f - offset.Y);
            // uvMin goes on the first corner and uvMax on the opposite one, so the texture
            // stretches across the whole box.
            verts[vertCount+0].Position.X = o.X;
            verts[vertCount+0].Position.Y = o.Y;
            verts[vertCount+0].Position.Z = z;
            verts[vertCount+0].Color = color;
            verts[vertCount+0].TextureCoordinate.X = uvMin.X;
            verts[vertCount+0].TextureCoordinate.Y = uvMin.Y;
            verts[vertCount+1].Position.X = o.X + 2 * u.X;
            verts[vertCount+1].Position.Y = o.Y + 2 * u.Y;
            verts[vertCount+1].Position.Z = z;
            verts[vertCount+1].Color = color;
            verts[vertCount+1].TextureCoordinate.X = uvMax.X;
            verts[vertCount+1].TextureCoordinate.Y = uvMin.Y;
            verts[vertCount+2].Position.X = o.X + 2 * u.X + 2 * v.X;
            verts[vertCount+2].Position.Y = o.Y + 2 * u.Y + 2 * v.Y;
            verts[vertCount+2].Position.Z = z;
            verts[vertCount+2].Color = color;
            verts[vertCount+2].TextureCoordinate.X = uvMax.X;
            verts[vertCount+2].TextureCoordinate.Y = uvMax.Y;
            verts[vertCount+3].Position.X = o.X + 2 * v.X;
            verts[vertCount+3].Position.Y = o.Y + 2 * v.Y;
            verts[vertCount+3].Position.Z = z;
            verts[vertCount+3].Color = color;
            verts[vertCount+3].TextureCoordinate.X = uvMin.X;
            verts[vertCount+3].TextureCoordinate.Y = uvMax.Y;
            idxs[idxCount+0] = vertCount + 0;
            idxs[idxCount+1] = vertCount + 1;
            idxs[idxCount+2] = vertCount + 2;
            idxs[idxCount+3] = vertCount + 0;
            idxs[idxCount+4] = vertCount + 2;
            idxs[idxCount+5] = vertCount + 3;
            vertCount += 4;
            idxCount += 6;
        }
        public void AddBox(Vector2 p, Vector2 u, Vector2 v, Vector2 offset, float z, Color color) {
            AddBox(p, u, v, offset, z, color, Vector2.Zero, Vector2.One);
        }

        // add a filled circle
        public void AddCircle(Vector2 p, float z, float rad, Color color)
        {
            // circle center vertex
            verts[vertCount] = new VertexPositionColorTexture(new Vector3(p, z), color, new Vector2(0, 0));
            // The center is darkened 20% toward black, so the color brightens from the middle out
            // to the rim.
            verts[vertCount].Color = Color.Lerp(verts[vertCount].Color, Color.Black, 0.2f);
            // Twelve rim vertices follow the center, 13 in all, and twelve triangles use 36
            // indices. Angles start on +Y, with X taken from the sine, and the texture coordinates
            // place the rim inside the 0..1 square.
            for (int i = 0; i < 12; ++i){
                // determine the next index
                int j = (i + 1) % 12;
                // find our angle
                float t0 = i * (float)(2 * Math.PI) / 12;
                // determine the exterior vertices
                Vector2 v1 = new Vector2(p.X + rad * (float)Math.Sin(t0), p.Y + rad * (float)Math.Cos(t0));
                // create a new vertex
                verts[i + 1 + vertCount] = new VertexPositionColorTexture(new Vector3(v1, z), color,
                    new Vector2(0.5f * (1 + (float)Math.Sin(t0)), 0.5f * (1 + (float)Math.Cos(t0))));
                // add indexes for the triangle
                idxs[idxCount + 0] = vertCount;
                idxs[idxCount + 1] = i + 1 + vertCount;
                idxs[idxCount + 2] = j + 1 + vertCount;
                idxCount += 3;
            }
            vertCount += 13;
        }

        // add a filled line
        public void AddLine(Vector2 a, Vector2 b, float z, float width, Color color)
        {
            Vector2 t = b - a;
            float length = t.Length();
            // A zero-length line falls back to the X axis and draws a 2*width square centered on
            // a.
            Vector2 u = length > 0.000001f ? t / length : new Vector2(1, 0);
            Vector2 v = new Vector2(u.Y, -u.X);
            Vector2 p = a - width * u;
            // The box runs width past each end and width to each side: a=(0,0), b=(10,0) and width
            // 1 give corners (-1,1), (-1,-1), (11,-1) and (11,1).
            AddBox(p, width * v, (0.5f * length + width) * u, new Vector2(0, 1), z, color);
        }

        // add a filled ring with a constant width
        public void AddRing(Vector2 p, float z, float rad, float width, Color color)
        {
            // The segment count grows with the square root of the radius and never drops below 3:
            // rad 16 gives 20 segments, each an AddLine costing 4 vertices and 6 indices.
            int num = Math.Max((int)(5 * Math.Sqrt(rad)), 3);
            for (int n = 0; n < num; ++n){
                int m = (n + 1) % num;
                float t0 = n * (float)(2 * Math.PI) / num;
                float t1 = m * (float)(2 * Math.PI) / num;
                Vector2 v0 = p + new Vector2(rad * (float)Math.Sin(t0), rad * (float)Math.Cos(t0));
                Vector2 v1 = p + new Vector2(rad * (float)Math.Sin(t1), rad * (float)Math.Cos(t1));
                // Each segment extends width past both ends, so neighboring segments overlap at
                // the joints.
                AddLine(v0, v1, z, width, color);
            }
        }

        // draw our stored triangles
        public void Draw(GraphicsDevice device, Effect fx, Texture2D tex)
        {
            if (idxCount <= 0)
                return;
            vertb.SetData<VertexPositionColorTexture>(verts, 0, vertCount);
            idxb.SetData<int>(idxs, 0, idxCount);
            // before anything, we need to scissor; clip Y points up and pixel Y down, so the
            // rectangle's top comes from the clip range's top
            Vector3 min = 0.5f * (Vector3.Min(screenMin, screenMax) + new Vector3(1));
            // Min and Max accept reversed ranges. On an 800x600 viewport, screenMin (-1,-1) and
            // screenMax (0,1) give the rectangle (0,0,400,600), the left half.
            Vector3 max = 0.5f * (Vector3.Max(screenMin, screenMax) + new Vector3(1));
            Vector3 range = max - min;
            device.ScissorRectangle = new Rectangle((int)(min.X * device.Viewport.Width), (int)((1.0f - max.Y) * device.Viewport.Height), 
                (int)(range.X * device.Viewport.Width), (int)(range.Y * device.Viewport.Height));
            device.RasterizerState = scissorNoCull;
            // Depth testing is off only if the caller has already set noDepthBuffer; any other
            // state is replaced with the default depth test.
            if (device.DepthStencilState != noDepthBuffer)
                device.DepthStencilState = DepthStencilState.Default;
            // The effect must declare parameters with these names.
            fx.Parameters["screenMin"].SetValue(screenMin);
            fx.Parameters["screenMax"].SetValue(screenMax);
            fx.Parameters["worldMin"].SetValue(worldMin);
            fx.Parameters["worldMax"].SetValue(worldMax);
            fx.Parameters["tex"].SetValue(tex == null ? defaultTexture : tex);
            for (int i = 0; i < fx.CurrentTechnique.Passes.Count; ++i)
            {
                EffectPass pass = fx.CurrentTechnique.Passes[i];
                pass.Apply();
                device.SetVertexBuffer(vertb);
                device.Indices = idxb;
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertCount, 0, idxCount / 3);
            }
            // CullNone leaves scissoring off for whatever draws next.
            device.RasterizerState = RasterizerState.CullNone;
        }

        // reset for drawing next frame
        public void Reset()
        {
            vertCount = 0;
            idxCount = 0;
        }
    }
}
