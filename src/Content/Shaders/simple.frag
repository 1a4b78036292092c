// Vertex colour times texture: simple, entity and point_resample.
uniform sampler2D tex;
varying vec4 vColor;
varying vec2 vTexCoord;

void main()
{
	gl_FragColor = texture2D(tex, vTexCoord) * vColor;
}
