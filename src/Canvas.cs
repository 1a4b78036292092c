/*
 * Keeps a trail of earlier frames: two half-viewport render targets take turns. Each Commit
 * redraws the previous one through blurFx into the free target, draws the frame's zGraphics batch
 * over it, then swaps. Callers queue geometry into zGraphics, call Commit once per frame, and then
 * read Texture.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Zombiez {
	class Canvas {
		public ZGraphics zGraphics;

		public Texture2D Texture { get { return rts[cur]; } }

		public Canvas(GraphicsDevice device, Effect blurFx, int maxVerts, int maxIdx, Vector3 worldMin, Vector3 worldMax, Vector3 screenMin, Vector3 screenMax) {
			rts = new RenderTarget2D[] {
				new RenderTarget2D(device, device.Viewport.Width / 2, device.Viewport.Height / 2, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents),
				new RenderTarget2D(device, device.Viewport.Width / 2, device.Viewport.Height / 2, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.DiscardContents),
			};
			cur = 0;

			var renderRt = device.GetRenderTargets();
			device.SetRenderTarget(rts[0]);
			device.SetRenderTargets(renderRt);
			this.blurFx = blurFx;

			blurGraphics = new ZGraphics(device, 4, 6);
			blurGraphics.worldMin = -Vector3.One;
			blurGraphics.worldMax = Vector3.One;
			blurGraphics.screenMin = -Vector3.One;
			blurGraphics.screenMax = Vector3.One;
			zGraphics = new ZGraphics(device, maxVerts, maxIdx);
			zGraphics.worldMin = worldMin;
			zGraphics.worldMax = worldMax;
			zGraphics.screenMin = screenMin;
			zGraphics.screenMax = screenMax;
		}

		public void Commit(GraphicsDevice device, Effect fx, Texture2D tex) {
			// XOR flips between 0 and 1, so the free target is always the one Texture does not
			// return.
			int work = cur ^ 1;

			// set the unused render target and blur the last frame
			var targetRt = device.GetRenderTargets();
			device.SetRenderTarget(rts[work]);
			var prevDs = device.DepthStencilState;
			device.DepthStencilState = ZGraphics.noDepthBuffer;
			// Texel size of the source target, e.g. a 1280x720 viewport gives 640x360 targets and
			// (1/640, 1/360).
			blurFx.Parameters["invTexDims"].SetValue(new Vector2(1.0f / rts[cur].Width, 1.0f / rts[cur].Height));
			blurGraphics.AddBox(Vector2.Zero, Vector2.UnitX, -Vector2.UnitY, Vector2.Zero, 0.5f, Color.White);
			blurGraphics.Draw(device, blurFx, rts[cur]);
			blurGraphics.Reset();

			// draw the texture we want (the one from this frame)
			zGraphics.Draw(device, fx, tex);
			zGraphics.Reset();

			// finish this frame
			device.SetRenderTargets(targetRt);
			device.DepthStencilState = prevDs;
			// The target just drawn becomes what Texture returns and the blur source for the next
			// Commit.
			cur = work;
		}

		RenderTarget2D[] rts;
		int cur;
		Effect blurFx;
		ZGraphics blurGraphics;
	}
}
