// Last frame's canvas, averaged with its four neighbouring texels.
uniform vec4 ps_uniforms_vec4[1];
#define invTexDims ps_uniforms_vec4[0].xy
uniform sampler2D tex;
varying vec4 vColor;
varying vec2 vTexCoord;

void main()
{
	vec4 sum = 2.0 * texture2D(tex, vTexCoord);
	sum += texture2D(tex, vTexCoord + vec2(invTexDims.x, 0.0));
	sum += texture2D(tex, vTexCoord - vec2(invTexDims.x, 0.0));
	sum += texture2D(tex, vTexCoord + vec2(0.0, invTexDims.y));
	sum += texture2D(tex, vTexCoord - vec2(0.0, invTexDims.y));
	gl_FragColor = sum / 6.0 * vColor;
}
