/*
 * SaveState holds nothing. TextInput edits a name string from the keyboard, polled once per
 * Update; a held key types once, then again every kRepeatInterval calls. Http sends GET and POST
 * requests without blocking the caller and passes the response body as a string to a callback on a
 * thread-pool thread. Failures are only printed to the console, and the callback is not called.
 * PostEncrypted encrypts the body with TripleDES before posting it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Zombiez {
	class SaveState {
		public SaveState() {
		}
	}

	class TextInput {
		public string name;
		public int maxLength;

		public TextInput() {
			name = "";
			maxLength = 16;
			// keys holds a hold counter per character, indexed by the unshifted character's code;
			// clearKeys marks which counters Update zeroes at its end.
			keys = new byte[256];
			clearKeys = new bool[256];

			for (int i = 0; i < 256; ++i) {
				keys[i] = 0;
				clearKeys[i] = true;
			}

			delete = 0;
			clearDelete = true;
			shift = false;
		}

		public void Update() {
			// Every counter is first marked for reset, and UpdateKey removes the mark only for
			// keys held this poll that are still under the repeat interval. Released keys
			// therefore start fresh, and a re-press types at once.
			for (int i = 0; i < clearKeys.Length; ++i) {
				clearKeys[i] = true;
			}
			clearDelete = true;

			var pressed = Microsoft.Xna.Framework.Input.Keyboard.GetState().GetPressedKeys();
			// Shift is read once before the loop, so it applies to every character typed in this
			// call.
			shift = pressed.Any(k => k == Microsoft.Xna.Framework.Input.Keys.LeftShift || k == Microsoft.Xna.Framework.Input.Keys.RightShift);
			for (int i = 0; i < pressed.Length; ++i) {
				switch (pressed[i]) {
				// Backspace and Delete both go through Delete and share one counter, so holding
				// both deletes no faster than holding one.
				case Microsoft.Xna.Framework.Input.Keys.Back:
					Delete();
					break;
				case Microsoft.Xna.Framework.Input.Keys.Delete:
					Delete();
					break;
				case Microsoft.Xna.Framework.Input.Keys.Space:
					UpdateKey(' ', ' ');
					break;
				case Microsoft.Xna.Framework.Input.Keys.A:
					UpdateKey('a', 'A');
					break;
				case Microsoft.Xna.Framework.Input.Keys.B:
					UpdateKey('b', 'B');
					break;
				case Microsoft.Xna.Framework.Input.Keys.C:
					UpdateKey('c', 'C');
					break;
				case Microsoft.Xna.Framework.Input.Keys.D:
					UpdateKey('d', 'D');
					break;
				case Microsoft.Xna.Framework.Input.Keys.E:
					UpdateKey('e', 'E');
					break;
				case Microsoft.Xna.Framework.Input.Keys.F:
					UpdateKey('f', 'F');
					break;
				case Microsoft.Xna.Framework.Input.Keys.G:
					UpdateKey('g', 'G');
					break;
				case Microsoft.Xna.Framework.Input.Keys.H:
					UpdateKey('h', 'H');
					break;
				case Microsoft.Xna.Framework.Input.Keys.I:
					UpdateKey('i', 'I');
					break;
				case Microsoft.Xna.Framework.Input.Keys.J:
					UpdateKey('j', 'J');
					break;
				case Microsoft.Xna.Framework.Input.Keys.K:
					UpdateKey('k', 'K');
					break;
				case Microsoft.Xna.Framework.Input.Keys.L:
					UpdateKey('l', 'L');
					break;
				case Microsoft.Xna.Framework.Input.Keys.M:
					UpdateKey('m', 'M');
					break;
				case Microsoft.Xna.Framework.Input.Keys.N:
					UpdateKey('n', 'N');
					break;
				case Microsoft.Xna.Framework.Input.Keys.O:
					UpdateKey('o', 'O');
					break;
				case Microsoft.Xna.Framework.Input.Keys.P:
					UpdateKey('p', 'P');
					break;
				case Microsoft.Xna.Framework.Input.Keys.Q:
					UpdateKey('q', 'Q');
					break;
				case Microsoft.Xna.Framework.Input.Keys.R:
					UpdateKey('r', 'R');
					break;
				case Microsoft.Xna.Framework.Input.Keys.S:
					UpdateKey('s', 'S');
					break;
				case Microsoft.Xna.Framework.Input.Keys.T:
					UpdateKey('t', 'T');
					break;
				case Microsoft.Xna.Framework.Input.Keys.U:
					UpdateKey('u', 'U');
					break;
				case Microsoft.Xna.Framework.Input.Keys.V:
					UpdateKey('v', 'V');
					break;
				case Microsoft.Xna.Framework.Input.Keys.W:
					UpdateKey('w', 'W');
					break;
				case Microsoft.Xna.Framework.Input.Keys.X:
					UpdateKey('x', 'X');
					break;
				case Microsoft.Xna.Framework.Input.Keys.Y:
					UpdateKey('y', 'Y');
					break;
				case Microsoft.Xna.Framework.Input.Keys.Z:
					UpdateKey('z', 'Z');
					break;
				case Microsoft.Xna.Framework.Input.Keys.D0:
					UpdateKey('0', ')');
					break;
				case Microsoft.Xna.Framework.Input.Keys.D1:
					UpdateKey('1', '!');
					break;
				case Microsoft.Xna.Framework.Input.Keys.D2:
					UpdateKey('2', '@');
					break;
				case Microsoft.Xna.Framework.Input.Keys.D3:
					UpdateKey('3', '#');
					break;
				case Microsoft.Xna.Framework.Input.Keys.D4:
					UpdateKey('4', '$');
					break;
				case Microsoft.Xna.Framework.Input.Keys.D5:
					UpdateKey('5', '%');
					break;
				case Microsoft.Xna.Framework.Input.Keys.D6:
					UpdateKey('6', '^');
					break;
				case Microsoft.Xna.Framework.Input.Keys.D7:
					UpdateKey('7', '&');
					break;
				case Microsoft.Xna.Framework.Input.Keys.D8:
					UpdateKey('8', '*');
					break;
				case Microsoft.Xna.Framework.Input.Keys.D9:
					UpdateKey('9', '(');
					break;
				// Keypad keys reuse the counter slot of the character they type, so NumPad0 and D0
				// held together type one character, not two.
				case Microsoft.Xna.Framework.Input.Keys.NumPad0:
					UpdateKey('0', '0');
					break;
				case Microsoft.Xna.Framework.Input.Keys.NumPad1:
					UpdateKey('1', '1');
					break;
				case Microsoft.Xna.Framework.Input.Keys.NumPad2:
					UpdateKey('2', '2');
					break;
				case Microsoft.Xna.Framework.Input.Keys.NumPad3:
					UpdateKey('3', '3');
					break;
				case Microsoft.Xna.Framework.Input.Keys.NumPad4:
					UpdateKey('4', '4');
					break;
				case Microsoft.Xna.Framework.Input.Keys.NumPad5:
					UpdateKey('5', '5');
					break;
				case Microsoft.Xna.Framework.Input.Keys.NumPad6:
					UpdateKey('6', '6');
					break;
				case Microsoft.Xna.Framework.Input.Keys.NumPad7:
					UpdateKey('7', '7');
					break;
				case Microsoft.Xna.Framework.Input.Keys.NumPad8:
					UpdateKey('8', '8');
					break;
				case Microsoft.Xna.Framework.Input.Keys.NumPad9:
					UpdateKey('9', '9');
					break;
				case Microsoft.Xna.Framework.Input.Keys.Divide:
					UpdateKey('/', '/');
					break;
				case Microsoft.Xna.Framework.Input.Keys.Multiply:
					UpdateKey('*', '*');
					break;
				case Microsoft.Xna.Framework.Input.Keys.Subtract:
					UpdateKey('-', '-');
					break;
				case Microsoft.Xna.Framework.Input.Keys.Add:
					UpdateKey('+', '+');
					break;
				case Microsoft.Xna.Framework.Input.Keys.Decimal:
					UpdateKey('.', '.');
					break;
				case Microsoft.Xna.Framework.Input.Keys.OemBackslash:
					UpdateKey('\\', '\\');
					break;
				case Microsoft.Xna.Framework.Input.Keys.OemCloseBrackets:
					UpdateKey(']', '}');
					break;
				case Microsoft.Xna.Framework.Input.Keys.OemComma:
					UpdateKey(',', '<');
					break;
				case Microsoft.Xna.Framework.Input.Keys.OemMinus:
					UpdateKey('-', '_');
					break;
				case Microsoft.Xna.Framework.Input.Keys.OemOpenBrackets:
					UpdateKey('[', '{');
					break;
				case Microsoft.Xna.Framework.Input.Keys.OemPeriod:
					UpdateKey('.', '>');
					break;
				case Microsoft.Xna.Framework.Input.Keys.OemPipe:
					UpdateKey('\\', '|');
					break;
				case Microsoft.Xna.Framework.Input.Keys.OemPlus:
					UpdateKey('=', '+');
					break;
				case Microsoft.Xna.Framework.Input.Keys.OemQuestion:
					UpdateKey('/', '?');
					break;
				case Microsoft.Xna.Framework.Input.Keys.OemQuotes:
					UpdateKey('\'', '"');
					break;
				case Microsoft.Xna.Framework.Input.Keys.OemSemicolon:
					UpdateKey(';', ':');
					break;
				case Microsoft.Xna.Framework.Input.Keys.OemTilde:
					UpdateKey('`', '~');
					break;
				default:
					break;
				}
			}

			for (int i = 0; i < clearKeys.Length; ++i) {
				if (clearKeys[i]) {
					keys[i] = 0;
				}
			}
			if (clearDelete) {
				delete = 0;
			}
		}

		/// <summary>
		/// Trace with kRepeatInterval 15. On the first Update a key is held, the counter is 0, so
		/// the character is appended and the counter becomes 1. The counter climbs each call until
		/// it reaches 15, which leaves the reset mark set; Update then zeroes it, and the 16th call
		/// appends again. Nothing is appended once name reaches maxLength.
		/// </summary>
		void UpdateKey(char low, char hi) {
			// Every mapped character is below 128, so its code fits the 256-entry arrays; a
			// character above 255 would make Convert.ToByte throw.
			byte index = Convert.ToByte(low);
			if (keys[index] == 0 && name.Length < maxLength) {
				name += (shift ? hi : low);
			}
			++keys[index];
			clearKeys[index] = keys[index] >= kRepeatInterval;
		}

		void Delete() {
			// Same counting as UpdateKey: one character is removed on the first held call and
			// again every 15 calls, and an empty name stays empty.
			if (delete == 0 && name.Length > 0) {
				name = name.Substring(0, name.Length - 1);
			}
			++delete;
			clearDelete = delete >= kRepeatInterval;
		}

		byte[] keys;
		bool[] clearKeys;
		byte delete;
		bool clearDelete;
		bool shift;
		public const int kRepeatInterval = 15;
	}

	class Http {
		/// <summary>
		/// Milliseconds, so 120 seconds.
		/// </summary>
		private const int DefaultTimeout = 120000;

		/// <summary>
		/// The thread pool calls this when Get's wait ends. On a timeout, aborting makes the
		/// pending response end with an error, which GetAsyncCallback catches and logs. When
		/// timedOut is false the response has already completed, and nothing is done.
		/// </summary>
		private static void TimeoutCallback(object state, bool timedOut) {
			if (timedOut) {
				System.Net.HttpWebRequest request = state as System.Net.HttpWebRequest;
				if (request != null) {
					request.Abort();
				}
			}
		}

		private class GetState {
			public System.Net.HttpWebRequest request;
			public Action<string> userCallback;
		}

		/// <summary>
		/// Runs on a thread-pool thread, so responseCallback does too. An exception thrown by the
		/// callback lands in the same catch and is only printed.
		/// </summary>
		private static void GetAsyncCallback(IAsyncResult ar) {
			GetState state = (GetState)ar.AsyncState;

			try {
				System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)state.request.EndGetResponse(ar);
				StreamReader reader = new StreamReader(response.GetResponseStream());
				state.userCallback(reader.ReadToEnd());
			} catch (Exception e) {
				Console.WriteLine("Could not get the request stream.");
				Console.WriteLine(e.Source);
				Console.WriteLine(e.Message);
			}
		}

		public static void Get(string uri, Action<string> responseCallback) {
			var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(uri);
			var state = new GetState();
			state.request = request;
			state.userCallback = responseCallback;

			// BeginGetResponse returns at once. The wait registered below fires a single time,
			// either when the response completes or after DefaultTimeout.
			var result = request.BeginGetResponse(new AsyncCallback(GetAsyncCallback), state);

			// this line implements the timeout, if there is a timeout, the callback fires and the request becomes aborted
			ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, new WaitOrTimerCallback(TimeoutCallback), request, DefaultTimeout, true);
		}

		private class PostState {
			public string uri;
			public string data;
			public Action<string> userCallback;
		}

		/// <summary>
		/// Queued by Post, this makes the request synchronously on a pool thread, so blocking here
		/// does not hold up the caller; the callback runs on this thread.
		/// </summary>
		private static void PostThread(object stateObj) {
			var state = (PostState)stateObj;

			// Appending the current tick count makes each request URL differ.
			var request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(state.uri + "?forceRefresh=" + DateTime.Now.Ticks);
			request.KeepAlive = false;
			request.ProtocolVersion = System.Net.HttpVersion.Version10;
			request.Method = "POST";

			// ContentLength must equal the number of bytes written to the request stream below.
			byte[] bytes = System.Text.Encoding.ASCII.GetBytes(state.data);
			request.ContentType = "application/x-www-form-urlencoded";
			request.ContentLength = bytes.Length;

			try {
				Stream outputStream = request.GetRequestStream();
				outputStream.Write(bytes, 0, bytes.Length);
				outputStream.Close();

				var response = (System.Net.HttpWebResponse)request.GetResponse();
				StreamReader reader = new StreamReader(response.GetResponseStream());
				state.userCallback(reader.ReadToEnd());
			} catch (System.Net.WebException e) {
				Console.WriteLine(e.Source);
				Console.WriteLine(e.Message);
			}
		}

		public static void Post(string uri, string data, Action<string> responseCallback) {
			var state = new PostState();
			state.uri = uri;
			state.data = data;
			state.userCallback = responseCallback;

			// Returns at once; the request and the callback happen later on a pool thread.
			ThreadPool.QueueUserWorkItem(PostThread, state);
		}

		public static void PostEncrypted(string uri, string data, string twentyFourCharKey, Action<string> responseCallback) {
			// Encryption runs on the caller's thread, so a key whose bytes are not 16 or 24 long
			// throws here, before anything is queued.
			Post(uri, Encrypt(data, twentyFourCharKey, false), responseCallback);
		}

		/// <summary>
		/// With useHashing false, the key's UTF-8 bytes are used directly as the TripleDES key.
		/// With it true, MD5 turns any key into 16 bytes.
		/// </summary>
		static string Encrypt(string toEncrypt, string key, bool useHashing) {
			byte[] keyArray = System.Text.Encoding.UTF8.GetBytes(key);
			byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(toEncrypt);

			if (useHashing) {
				var hashmd5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
				keyArray = hashmd5.ComputeHash(keyArray);
			}

			var tdes = new System.Security.Cryptography.TripleDESCryptoServiceProvider();
			tdes.Key = keyArray;
			tdes.Mode = System.Security.Cryptography.CipherMode.CBC;
			// Zero padding fills the plaintext out to a multiple of the 8-byte block, so a 10-byte
			// message becomes 16 bytes of ciphertext.
			tdes.Padding = System.Security.Cryptography.PaddingMode.Zeros;
			// A new random IV is made on each call and prepended to the output. With the 10-byte
			// example, 8 IV bytes plus 16 ciphertext bytes give 24 bytes, which Base64 turns into
			// 32 characters.
			tdes.GenerateIV();

			var cTransform = tdes.CreateEncryptor();
			byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

			byte[] out_ = new byte[tdes.IV.Length + resultArray.Length];
			Buffer.BlockCopy(tdes.IV, 0, out_, 0, tdes.IV.Length);
			Buffer.BlockCopy(resultArray, 0, out_, tdes.IV.Length, resultArray.Length);

			return Convert.ToBase64String(out_, 0, out_.Length);
		}
	}
}
