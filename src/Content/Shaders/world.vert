// Shared by every effect: ZGraphics.WorldToClip on the GPU, applied to z as well for depth.
uniform vec4 vs_uniforms_vec4[4];
#define screenMin vs_uniforms_vec4[0].xyz
#define screenMax vs_uniforms_vec4[1].xyz
#define worldMin vs_uniforms_vec4[2].xyz
#define worldMax vs_uniforms_vec4[3].xyz
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
attribute vec4 vs_v2;
varying vec4 vColor;
varying vec2 vTexCoord;
varying vec2 vWorld;

void main()
{
	vec3 p = (vs_v0.xyz - worldMin) / (worldMax - worldMin) * (screenMax - screenMin) + screenMin;
	gl_Position = vec4(p, 1.0);
	vColor = vs_v1;
	vTexCoord = vs_v2.xy;
	vWorld = vs_v0.xy;
	gl_Position.y = gl_Position.y * posFixup.y;
	gl_Position.xy += posFixup.zw * gl_Position.ww;
	gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
