// Darkness over the field, lifted around two lights at world positions; each light reaches
// about four times its strength in world units. The noise texture grains the dark.
uniform vec4 ps_uniforms_vec4[4];
#define lightPos0 ps_uniforms_vec4[0].xy
#define lightPos1 ps_uniforms_vec4[1].xy
#define lightStrength0 ps_uniforms_vec4[2].x
#define lightStrength1 ps_uniforms_vec4[3].x
uniform sampler2D tex;
varying vec4 vColor;
varying vec2 vTexCoord;
varying vec2 vWorld;

float light(vec2 pos, float strength)
{
	vec2 d = vWorld - pos;
	float reach = 4.0 * strength;
	return exp(-dot(d, d) / (reach * reach + 0.0001));
}

void main()
{
	float lit = clamp(light(lightPos0, lightStrength0) + light(lightPos1, lightStrength1), 0.0, 1.0);
	float grain = 0.8 + 0.4 * texture2D(tex, vTexCoord).r;
	gl_FragColor = vec4(0.0, 0.0, 0.0, 0.6 * (1.0 - lit) * grain * vColor.a);
}
