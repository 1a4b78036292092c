// The build step that writes the content MGCB cannot build here: the effects, packed from the
// GLSL in Shaders/ into MGFX .xnb files, and silent placeholder sounds, as SoundEffect .xnb
// files and as the XACT settings, wave bank and sound bank that Battlefield opens.
using System.IO;
using System.Text;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

public class PackContent : Task
{
	[Required] public string ShaderDir { get; set; }
	[Required] public string OutputDir { get; set; }
	[Required] public string[] Cues { get; set; }
	[Required] public string[] SoundEffects { get; set; }

	const int kSampleRate = 22050;
	// A tenth of a second of 16-bit mono silence.
	static readonly byte[] silence = new byte[kSampleRate / 10 * 2];

	// Each effect: its name, its pixel shader, whether it samples with points, and the pixel
	// shader's parameters, one vec4 row each in this order, with their column counts.
	static readonly object[][] effects = new object[][] {
		new object[] { "entity", "simple.frag", false, new string[0], new int[0] },
		new object[] { "simple", "simple.frag", false, new string[0], new int[0] },
		new object[] { "point_resample", "simple.frag", true, new string[0], new int[0] },
		new object[] { "blur", "blur.frag", false, new string[] { "invTexDims" }, new int[] { 2 } },
		new object[] { "knight_light", "knight_light.frag", false,
			new string[] { "lightPos0", "lightPos1", "lightStrength0", "lightStrength1" }, new int[] { 2, 2, 1, 1 } },
	};

	public override bool Execute()
	{
		Directory.CreateDirectory(OutputDir);
		string vertex = File.ReadAllText(Path.Combine(ShaderDir, "world.vert"));
		for (int i = 0; i < effects.Length; ++i)
		{
			object[] e = effects[i];
			byte[] mgfx = Effect(i + 1, vertex, File.ReadAllText(Path.Combine(ShaderDir, (string)e[1])), (bool)e[2], (string[])e[3], (int[])e[4]);
			WriteXnb((string)e[0], "Microsoft.Xna.Framework.Content.EffectReader", w => { w.Write(mgfx.Length); w.Write(mgfx); });
		}
		foreach (string name in SoundEffects)
		{
			WriteXnb(name, "Microsoft.Xna.Framework.Content.SoundEffectReader", w =>
			{
				// WAVEFORMATEX: PCM, mono, rate, bytes a second, block align, bits, no extra.
				w.Write(18);
				w.Write((short)1); w.Write((short)1); w.Write(kSampleRate); w.Write(kSampleRate * 2);
				w.Write((short)2); w.Write((short)16); w.Write((short)0);
				w.Write(silence.Length); w.Write(silence);
				w.Write(0); w.Write(0); w.Write(silence.Length * 1000 / (kSampleRate * 2));
			});
		}
		File.WriteAllBytes(Path.Combine(OutputDir, "xactZombiez.xgs"), Settings());
		File.WriteAllBytes(Path.Combine(OutputDir, "myWaveBank.xwb"), WaveBank());
		File.WriteAllBytes(Path.Combine(OutputDir, "mySoundBank.xsb"), SoundBank());
		return true;
	}

	delegate void Payload(BinaryWriter w);

	void WriteXnb(string name, string reader, Payload payload)
	{
		var body = new MemoryStream();
		var w = new BinaryWriter(body);
		// One reader, no shared resources, then the asset read by reader 1.
		w.Write((byte)1); w.Write(reader); w.Write(0);
		w.Write((byte)0);
		w.Write((byte)1);
		payload(w);
		w.Flush();
		using (var file = new BinaryWriter(File.Create(Path.Combine(OutputDir, name + ".xnb"))))
		{
			file.Write(Encoding.ASCII.GetBytes("XNBd"));
			file.Write((byte)5); file.Write((byte)0);
			file.Write((int)(10 + body.Length));
			file.Write(body.ToArray());
		}
	}

	static byte[] Effect(int key, string vertex, string pixel, bool point, string[] psParams, int[] psColumns)
	{
		var s = new MemoryStream();
		var w = new BinaryWriter(s);
		w.Write(Encoding.ASCII.GetBytes("MGFX")); w.Write((byte)10); w.Write((byte)0); w.Write(key);

		// Parameters 0-3 are the vertex shader's ranges, 4 the texture, then the pixel shader's.
		w.Write(psParams.Length > 0 ? 2 : 1);
		w.Write("vs_uniforms_vec4"); w.Write((short)64); w.Write(4);
		for (int i = 0; i < 4; ++i) { w.Write(i); w.Write((ushort)(16 * i)); }
		if (psParams.Length > 0)
		{
			w.Write("ps_uniforms_vec4"); w.Write((short)(16 * psParams.Length)); w.Write(psParams.Length);
			for (int i = 0; i < psParams.Length; ++i) { w.Write(5 + i); w.Write((ushort)(16 * i)); }
		}

		w.Write(2);
		w.Write(true); w.Write(vertex.Length); w.Write(Encoding.ASCII.GetBytes(vertex));
		w.Write((byte)0);
		w.Write((byte)1); w.Write((byte)0);
		string[] attributes = { "vs_v0", "vs_v1", "vs_v2" };
		w.Write((byte)3);
		for (int i = 0; i < 3; ++i) { w.Write(attributes[i]); w.Write((byte)i); w.Write((byte)0); w.Write((short)i); }

		w.Write(false); w.Write(pixel.Length); w.Write(Encoding.ASCII.GetBytes(pixel));
		w.Write((byte)1);
		w.Write((byte)0); w.Write((byte)0); w.Write((byte)0);
		w.Write(point);
		if (point)
		{
			// Clamp on U, V and W, a black border, point filtering, anisotropy 4, no mip bias.
			w.Write((byte)1); w.Write((byte)1); w.Write((byte)1);
			w.Write(new byte[] { 0, 0, 0, 0 });
			w.Write((byte)1); w.Write(4); w.Write(0); w.Write(0.0f);
		}
		w.Write("tex"); w.Write((byte)4);
		if (psParams.Length > 0) { w.Write((byte)1); w.Write((byte)1); } else w.Write((byte)0);
		w.Write((byte)0);

		w.Write(5 + psParams.Length);
		foreach (string name in new string[] { "screenMin", "screenMax", "worldMin", "worldMax" })
			Parameter(w, 1, name, 3);
		w.Write((byte)3); w.Write((byte)7); w.Write("tex"); w.Write(""); w.Write(0);
		w.Write((byte)0); w.Write((byte)0); w.Write(0); w.Write(0);
		for (int i = 0; i < psParams.Length; ++i)
			Parameter(w, psColumns[i] == 1 ? 0 : 1, psParams[i], psColumns[i]);

		w.Write(1);
		w.Write("Technique1"); w.Write(0);
		w.Write(1);
		w.Write("Pass1"); w.Write(0); w.Write(0); w.Write(1);
		w.Write(false); w.Write(false); w.Write(false);

		w.Write(Encoding.ASCII.GetBytes("MGFX"));
		w.Flush();
		return s.ToArray();
	}

	// A float parameter of class 0 (scalar) or 1 (vector), with no annotations, elements or
	// members, and zero for its first value.
	static void Parameter(BinaryWriter w, int parameterClass, string name, int columns)
	{
		w.Write((byte)parameterClass); w.Write((byte)3); w.Write(name); w.Write(""); w.Write(0);
		w.Write((byte)1); w.Write((byte)columns); w.Write(0); w.Write(0);
		for (int i = 0; i < columns; ++i) w.Write(0.0f);
	}

	// XACT settings: one category, "Default", that plays at most kMaxInstances sounds and
	// replaces the oldest; one public global variable, "Volume" (0 to 1, starting at 1); and one
	// curve that maps Volume onto the sounds' volume, from -96 dB at 0 to 0 dB at 1.
	const int kMaxInstances = 8;
	const int kSettingsHeader = 77;
	const string kCategory = "Default\0";
	const string kVariable = "Volume\0";
	const int kCurveOffset = kSettingsHeader + 10 + 13 + 8 + 7;

	static byte[] Settings()
	{
		var s = new MemoryStream();
		var w = new BinaryWriter(s);
		w.Write(Encoding.ASCII.GetBytes("XGSF")); w.Write((ushort)0); w.Write((ushort)42); w.Write((ushort)0);
		w.Write(0); w.Write(0); w.Write((byte)1);
		// Categories, variables, two unknowns, curves, DSP presets and DSP parameters.
		w.Write((ushort)1); w.Write((ushort)1); w.Write((ushort)0); w.Write((ushort)0);
		w.Write((ushort)1); w.Write((ushort)0); w.Write((ushort)0);
		int categories = kSettingsHeader, variables = categories + 10;
		int categoryNames = variables + 13, variableNames = categoryNames + kCategory.Length;
		w.Write(categories); w.Write(variables); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
		w.Write(categoryNames); w.Write(variableNames); w.Write(kCurveOffset); w.Write(0); w.Write(0);

		// 0xb4 is 0 dB; instance flags 2 << 3 replace the oldest; visibility 2 is public.
		w.Write((byte)kMaxInstances); w.Write((ushort)0); w.Write((ushort)0); w.Write((byte)(2 << 3));
		w.Write((ushort)0); w.Write((byte)0xb4); w.Write((byte)2);
		w.Write((byte)1); w.Write(1.0f); w.Write(0.0f); w.Write(1.0f);
		w.Write(Encoding.ASCII.GetBytes(kCategory));
		w.Write(Encoding.ASCII.GetBytes(kVariable));
		// Variable 0 drives parameter 0 (volume, in hundredths of a dB) along two linear points.
		w.Write((ushort)0); w.Write((byte)2); w.Write((ushort)0);
		w.Write(0.0f); w.Write(-9600.0f); w.Write((byte)0);
		w.Write(1.0f); w.Write(0.0f); w.Write((byte)0);
		w.Flush();
		return s.ToArray();
	}

	// One in-memory wave bank, "myWaveBank", that holds a single silent PCM wave.
	static byte[] WaveBank()
	{
		const int bankData = 52, metaData = bankData + 96, playRegion = metaData + 24;
		var s = new MemoryStream();
		var w = new BinaryWriter(s);
		w.Write(Encoding.ASCII.GetBytes("WBND")); w.Write(46); w.Write(44);
		w.Write(bankData); w.Write(96);
		w.Write(metaData); w.Write(24);
		w.Write(0); w.Write(0);
		w.Write(0); w.Write(0);
		w.Write(playRegion); w.Write(silence.Length);

		w.Write(0); w.Write(1); w.Write(Name64("myWaveBank")); w.Write(24); w.Write(0); w.Write(4); w.Write(0); w.Write(0L);

		// Format bits: PCM (0), one channel, the rate, block align 2, 16 bits.
		int format = (1 << 2) | (kSampleRate << 5) | (2 << 23) | (1 << 31);
		w.Write(0); w.Write(format); w.Write(0); w.Write(silence.Length); w.Write(0); w.Write(0);
		w.Write(silence);
		w.Flush();
		return s.ToArray();
	}

	// "mySoundBank": every cue is a simple cue whose sound plays the silent wave in the
	// Default category, with its volume on the settings' Volume curve.
	byte[] SoundBank()
	{
		const int header = 74, waveBanks = header, sound = waveBanks + 64;
		int simpleCues = sound + 19;
		int cueNames = simpleCues + 5 * Cues.Length;
		byte[] names = Encoding.ASCII.GetBytes(string.Join("\0", Cues) + "\0");

		var s = new MemoryStream();
		var w = new BinaryWriter(s);
		w.Write(Encoding.ASCII.GetBytes("SDBK")); w.Write((ushort)0); w.Write((ushort)43); w.Write((ushort)0);
		w.Write(0); w.Write(0); w.Write((byte)1);
		w.Write((ushort)Cues.Length); w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)Cues.Length);
		w.Write((byte)1); w.Write((ushort)1); w.Write((ushort)names.Length); w.Write((ushort)0);
		w.Write(simpleCues); w.Write(0); w.Write(cueNames); w.Write(0); w.Write(0); w.Write(0);
		w.Write(waveBanks); w.Write(0); w.Write(0); w.Write(sound);

		w.Write(Name64("myWaveBank"));
		// Flags 2: the sound has curves. Category 0, 0 dB, no pitch, priority 0, no filter; track
		// 0 of wave bank 0; then one curve, named by its offset in the settings file.
		w.Write((byte)2); w.Write((ushort)0); w.Write((byte)0xb4); w.Write((short)0); w.Write((byte)0);
		w.Write((ushort)0); w.Write((ushort)0); w.Write((byte)0);
		w.Write((ushort)7); w.Write((byte)1); w.Write(kCurveOffset);
		for (int i = 0; i < Cues.Length; ++i) { w.Write((byte)0); w.Write(sound); }
		w.Write(names);
		w.Flush();
		return s.ToArray();
	}

	static byte[] Name64(string name)
	{
		var bytes = new byte[64];
		Encoding.ASCII.GetBytes(name).CopyTo(bytes, 0);
		return bytes;
	}
}
