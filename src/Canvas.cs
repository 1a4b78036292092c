using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Zombiez {
	class Canvas {
		public ZGraphics zGraphics;

		public Texture2D Texture { get { return rts[cur].GetTexture(); } }

		public Canvas(GraphicsDevice device, Effect blurFx, int maxVerts, int maxIdx, Vector3 worldMin, Vector3 worldMax, Vector3 screenMin, Vector3 screenMax) {
			rts = new RenderTarget2D[] {
				new RenderTarget2D(device, device.Viewport.Width / 2, device.Viewport.Height / 2, 1, SurfaceFormat.Color, RenderTargetUsage.DiscardContents),
				new RenderTarget2D(device, device.Viewport.Width / 2, device.Viewport.Height / 2, 1, SurfaceFormat.Color, RenderTargetUsage.DiscardContents),
			};
			cur = 0;

			var renderRt = device.GetRenderTarget(0) as RenderTarget2D;
			device.SetRenderTarget(0, rts[0]);
			device.SetRenderTarget(0, renderRt);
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
			int work = cur ^ 1;

			// set the unused render target and blur the last frame
			var targetRt = device.GetRenderTarget(0);
			device.SetRenderTarget(0, rts[work]);
			var prevDs = device.DepthStencilBuffer;
			device.DepthStencilBuffer = null;
			blurFx.Parameters["invTexDims"].SetValue(new Vector2(1.0f / rts[cur].GetTexture().Width, 1.0f / rts[cur].GetTexture().Height));
			blurGraphics.AddBox(Vector2.Zero, Vector2.UnitX, -Vector2.UnitY, Vector2.Zero, 0.5f, Color.White);
			blurGraphics.Draw(device, blurFx, rts[cur].GetTexture());
			blurGraphics.Reset();

			// draw the texture we want (the one from this frame)
			zGraphics.Draw(device, fx, tex);
			zGraphics.Reset();

			// finish this frame
			device.SetRenderTarget(0, targetRt as RenderTarget2D);
			device.DepthStencilBuffer = prevDs;
			cur = work;
		}

		RenderTarget2D[] rts;
		int cur;
		Effect blurFx;
		ZGraphics blurGraphics;
	}
}
