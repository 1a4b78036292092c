using System;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Zombiez
{
    /// <summary>
    /// Ground mist: puffs carried by a coarse grid of drift over the world bounds. Pushes stir the
    /// grid, which settles back; the step runs on the thread pool between UpdateKick and
    /// UpdateSync.
    /// </summary>
    class MistBarn
    {
        const int kGridSize = 24;
        const int kMaxMist = 160;
        // A frame pushes for every zombie and explosion, plus the knight, his beams and rings.
        const int kMaxMods = Battlefield.kMaxZombies + Battlefield.kMaxExplosions + 64;
        // Drift gained per unit of push, and per unit of repel, in world units per second.
        const float kPushGain = 60.0f;
        const float kRepelGain = 20.0f;
        // The share of drift lost each second is about 1 - e^-kSettleRate.
        const float kSettleRate = 3.0f;
        const float kFadeTime = 2.0f;

        Random random;
        Vector2 worldMin, worldMax, cellSize;
        Vector2[] grid;
        Mist[] mists;

        // Pushes made during a frame go to pendingMods; the kick hands them to the step.
        MistMod[] pendingMods, stepMods;
        int pendingCount, stepCount;
        Task step;
        // Puffs blend into the empty target as premultiplied colour, which Draw lays over the
        // field with premultiplied alpha.
        static readonly BlendState premultiplyBlend = new BlendState
        {
            ColorSourceBlend = Blend.SourceAlpha,
            ColorDestinationBlend = Blend.InverseSourceAlpha,
            AlphaSourceBlend = Blend.One,
            AlphaDestinationBlend = Blend.InverseSourceAlpha
        };

        ZGraphics mistGraphics;
        ZGraphics overlayGraphics;
        RenderTarget2D mistRt;
        Effect fx;
        Texture2D tex;

        public MistBarn(GraphicsDevice device, ZGraphics worldGraphics, Effect fx, Texture2D tex)
        {
            random = new Random();
            worldMin = new Vector2(worldGraphics.worldMin.X, worldGraphics.worldMin.Y);
            worldMax = new Vector2(worldGraphics.worldMax.X, worldGraphics.worldMax.Y);
            cellSize = (worldMax - worldMin) / kGridSize;
            grid = new Vector2[kGridSize * kGridSize];
            mists = new Mist[kMaxMist];
            pendingMods = new MistMod[kMaxMods];
            stepMods = new MistMod[kMaxMods];

            mistGraphics = new ZGraphics(device, 4 * kMaxMist, 6 * kMaxMist);
            mistGraphics.worldMin = worldGraphics.worldMin;
            mistGraphics.worldMax = worldGraphics.worldMax;
            mistGraphics.screenMin = worldGraphics.screenMin;
            mistGraphics.screenMax = worldGraphics.screenMax;
            // The overlay maps clip space onto itself, so one box lays the mist target over the
            // whole screen.
            overlayGraphics = new ZGraphics(device, 4, 6);
            overlayGraphics.worldMin = -Vector3.One;
            overlayGraphics.worldMax = Vector3.One;
            overlayGraphics.screenMin = -Vector3.One;
            overlayGraphics.screenMax = Vector3.One;
            // Half resolution is enough for soft puffs.
            mistRt = new RenderTarget2D(device, device.Viewport.Width / 2, device.Viewport.Height / 2, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents);
            this.fx = fx;
            this.tex = tex;
        }

        public void Initialize()
        {
            UpdateSync();
            Array.Clear(grid, 0, grid.Length);
            pendingCount = 0;
            stepCount = 0;
            for (int i = 0; i < mists.Length; ++i)
            {
                Spawn(ref mists[i]);
                // Start part way through life so the puffs are not all replaced together.
                mists[i].life *= (float)random.NextDouble();
                mists[i].fadeIn = 1.0f;
            }
        }

        void Spawn(ref Mist mist)
        {
            mist.pos = new Vector2(MathHelper.Lerp(worldMin.X, worldMax.X, (float)random.NextDouble()), MathHelper.Lerp(worldMin.Y, worldMax.Y, (float)random.NextDouble()));
            mist.height = MathHelper.Lerp(-50.0f, 50.0f, (float)random.NextDouble());
            // A slow wander of up to 6 units a second on each axis.
            mist.vel = new Vector2(MathHelper.Lerp(-6, 6, (float)random.NextDouble()), MathHelper.Lerp(-6, 6, (float)random.NextDouble()));
            mist.rot = MathHelper.TwoPi * (float)random.NextDouble();
            mist.rotVel = MathHelper.Lerp(-0.3f, 0.3f, (float)random.NextDouble());
            mist.rad = MathHelper.Lerp(25.0f, 60.0f, (float)random.NextDouble());
            mist.fadeIn = 0.0f;
            mist.life = MathHelper.Lerp(6.0f, 12.0f, (float)random.NextDouble());
            mist.color = new Color(200, 205, 215, 40);
        }

        /// <summary>
        /// Queues a push for the next step: push adds drift inside rad, repel drives it outward
        /// from pos. Pushes past the queue's room are dropped.
        /// </summary>
        public void PushGrid(Vector2 pos, float rad, Vector2 push, float repel)
        {
            if (pendingCount >= pendingMods.Length)
                return;
            pendingMods[pendingCount].pos = pos;
            pendingMods[pendingCount].rad = rad;
            pendingMods[pendingCount].push = push;
            pendingMods[pendingCount].repel = repel;
            pendingCount++;
        }

        public void UpdateKick(float dt)
        {
            UpdateSync();
            MistMod[] swap = stepMods;
            stepMods = pendingMods;
            stepCount = pendingCount;
            pendingMods = swap;
            pendingCount = 0;
            step = Task.Run(() => Step(dt));
        }

        public void UpdateSync()
        {
            if (step != null)
            {
                step.Wait();
                step = null;
            }
        }

        int CellIndex(Vector2 p)
        {
            int x = (int)MathHelper.Clamp((p.X - worldMin.X) / cellSize.X, 0, kGridSize - 1);
            int y = (int)MathHelper.Clamp((p.Y - worldMin.Y) / cellSize.Y, 0, kGridSize - 1);
            return x + y * kGridSize;
        }

        void Step(float dt)
        {
            float reach = 0.5f * Math.Max(cellSize.X, cellSize.Y);
            for (int m = 0; m < stepCount; ++m)
            {
                MistMod mod = stepMods[m];
                // Only the cells whose centres can lie within reach of the push are visited.
                Vector2 reachMin = (mod.pos - worldMin - new Vector2(mod.rad + reach)) / cellSize;
                Vector2 reachMax = (mod.pos - worldMin + new Vector2(mod.rad + reach)) / cellSize;
                for (int y = Math.Max(0, (int)reachMin.Y); y < Math.Min(kGridSize, (int)reachMax.Y + 1); ++y)
                {
                    for (int x = Math.Max(0, (int)reachMin.X); x < Math.Min(kGridSize, (int)reachMax.X + 1); ++x)
                    {
                        Vector2 centre = worldMin + new Vector2(x + 0.5f, y + 0.5f) * cellSize;
                        Vector2 away = centre - mod.pos;
                        float d = away.Length();
                        // Cells whose centre lies within the radius, padded by half a cell, are
                        // stirred, the nearer the more.
                        if (d >= mod.rad + reach)
                            continue;
                        float falloff = 1.0f - d / (mod.rad + reach);
                        grid[x + y * kGridSize] += falloff * kPushGain * mod.push;
                        if (d > 0.0001f)
                            grid[x + y * kGridSize] += falloff * kRepelGain * mod.repel / d * away;
                    }
                }
            }

            float settle = (float)Math.Exp(-kSettleRate * dt);
            for (int i = 0; i < grid.Length; ++i)
            {
                grid[i] *= settle;
            }

            for (int i = 0; i < mists.Length; ++i)
            {
                mists[i].pos += dt * (mists[i].vel + grid[CellIndex(mists[i].pos)]);
                mists[i].rot += dt * mists[i].rotVel;
                mists[i].fadeIn = Math.Min(mists[i].fadeIn + dt / kFadeTime, 1.0f);
                mists[i].life -= dt;
                bool outside = mists[i].pos.X < worldMin.X - mists[i].rad || mists[i].pos.X > worldMax.X + mists[i].rad
                    || mists[i].pos.Y < worldMin.Y - mists[i].rad || mists[i].pos.Y > worldMax.Y + mists[i].rad;
                if (mists[i].life <= 0 || outside)
                {
                    Spawn(ref mists[i]);
                }
            }
        }

        /// <summary>
        /// Unlike Draw, this switches render targets: it renders the puffs into the mist's own
        /// target, which wipes what the frame had drawn, so it runs before the frame is cleared.
        /// The previous targets and depth state come back after it.
        /// </summary>
        public void DestructiveDraw(GraphicsDevice device)
        {
            RenderTargetBinding[] storedRt = device.GetRenderTargets();
            DepthStencilState storedDepth = device.DepthStencilState;
            BlendState storedBlend = device.BlendState;
            device.SetRenderTarget(mistRt);
            device.DepthStencilState = ZGraphics.noDepthBuffer;
            device.BlendState = premultiplyBlend;
            device.Clear(Color.Transparent);

            for (int i = 0; i < mists.Length; ++i)
            {
                float alpha = Math.Min(mists[i].fadeIn, Math.Min(mists[i].life / kFadeTime, 1.0f));
                Vector2 u = mists[i].rad * new Vector2((float)Math.Cos(mists[i].rot), (float)Math.Sin(mists[i].rot));
                Vector2 v = new Vector2(-u.Y, u.X);
                mistGraphics.AddBox(mists[i].pos, u, v, Vector2.One, mists[i].height, new Color(mists[i].color, (byte)(alpha * mists[i].color.A)));
            }
            mistGraphics.Draw(device, fx, tex);
            mistGraphics.Reset();

            device.SetRenderTargets(storedRt);
            device.DepthStencilState = storedDepth;
            device.BlendState = storedBlend;
        }

        /// <summary>
        /// Lays the mist that DestructiveDraw rendered over the current target.
        /// </summary>
        public void Draw(GraphicsDevice device)
        {
            BlendState storedBlend = device.BlendState;
            device.BlendState = BlendState.AlphaBlend;
            overlayGraphics.AddBox(Vector2.Zero, Vector2.UnitX, -Vector2.UnitY, Vector2.Zero, 0.5f, Color.White);
            overlayGraphics.Draw(device, fx, mistRt);
            overlayGraphics.Reset();
            device.BlendState = storedBlend;
        }
    }
}
