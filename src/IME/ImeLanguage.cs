/*
 * Turns Japanese text into a romaji pattern and tests typed text against such patterns. GetYomi
 * asks a COM input method object for the reading of a string. GetRomaji narrows that reading and
 * maps each kana, or a kana pair or triple, through the static FuriDic table into pattern text
 * whose groups, such as (ka|ca), list the accepted spellings. StartsWith splits a pattern into
 * groups and checks whether typed text is a prefix of one spelling sequence. The constructor
 * initializes COM on its thread and fills the shared table, and Dispose or the finalizer undoes
 * that initialization.
 */
namespace Cyvino.Components.IME {
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using System.Text;
	using Microsoft.VisualBasic;

	public class ImeLanguage {
		/// <summary>
		/// Resolves a ProgID or braced GUID string to a CLSID and returns an HRESULT, where S_OK
		/// (0) means success.
		/// </summary>
		[DllImport("ole32.dll", EntryPoint = "CLSIDFromString")]
		public static extern int CLSIDFromString(
			[MarshalAs(UnmanagedType.LPWStr)]
			string lpsz,
			out System.Guid pclsid);

		/// <summary>
		/// LPStruct passes each Guid by reference, as REFCLSID and REFIID expect. On success rpv
		/// holds an interface pointer carrying one reference that the caller owns.
		/// </summary>
		[DllImport("ole32.dll", EntryPoint = "CoCreateInstance")]
		public static extern int CoCreateInstance(
			[MarshalAs(UnmanagedType.LPStruct)]
			System.Guid rclsid,
			System.IntPtr pUnkOuter,
			uint dwClsContext,
			[MarshalAs(UnmanagedType.LPStruct)]
			System.Guid riid,
			out System.IntPtr rpv);

		[DllImport("ole32.dll", EntryPoint = "CoInitialize", CallingConvention = CallingConvention.StdCall)]
		public static extern int CoInitialize(System.IntPtr pvReserved);

		[DllImport("ole32.dll", EntryPoint = "CoUninitialize", CallingConvention = CallingConvention.StdCall)]
		public static extern int CoUninitialize();

		private const int S_OK = 0;

		/// <summary>
		/// Fills lpBuffer with the system text for a message code and returns the number of
		/// characters written, or 0 on failure.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "FormatMessage")]
		public static extern int FormatMessage(
			int dwFlags,
			System.IntPtr lpSource,
			int dwMessageId,
			int dwLanguageId,
			StringBuilder lpBuffer,
			int nSize,
			System.IntPtr va_list_arguments);

		private const int CLSCTX_LOCAL_SERVER = 0x4;
		private const int CLSCTX_INPROC_SERVER = 0x1;
		private const int CLSCTX_INPROC_HANDLER = 0x2;
		/// <summary>
		/// 0x1 | 0x4 = 0x5, so activation may use either an in-process or a local server.
		/// </summary>
		private const int CLSCTX_SERVER = (CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER);

		private const int FELANG_REQ_REV = 0x30000;
		private const int FELANG_CMODE_PINYIN = 0x00000100;
		/// <summary>
		/// GetYomi combines the two mode flags into 0x40000100.
		/// </summary>
		private const int FELANG_CMODE_NOINVISIBLECHAR = 0x40000000;

		public const int FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
		public const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
		public const int FORMAT_MESSAGE_ARGUMENT_ARRAY = 0x00002000;

		/// <summary>
		/// Set only when CoInitialize returned S_OK. Clearing it ensures CoUninitialize runs at
		/// most once per instance.
		/// </summary>
		private bool FInitialized;

		/// <summary>
		/// The field initializer runs on the constructing thread, which is the same thread that
		/// calls CoInitialize below.
		/// </summary>
		private int FThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

		public ImeLanguage() {
			var hr = ImeLanguage.CoInitialize(System.IntPtr.Zero);
			if (hr == S_OK) {
				FInitialized = true;
			}
			// FuriDic is static, so only the first instance fills it and later instances reuse it.
			// Add throws on a duplicate key, so each key must appear exactly once.
			if (FuriDic == null) {
				FuriDic = new Dictionary<string, string>();
				// Values use pattern syntax: parentheses group alternatives separated by '|', and
				// the rest is literal. Split and StartsWith read this syntax.
				FuriDic.Add("あ", "a");
				FuriDic.Add("い", "i");
				FuriDic.Add("う", "u");
				FuriDic.Add("え", "e");
				FuriDic.Add("お", "o");

				FuriDic.Add("か", "(ka|ca)");
				FuriDic.Add("き", "ki");
				FuriDic.Add("く", "(ku|cu)");
				FuriDic.Add("け", "ke");
				FuriDic.Add("こ", "(ko|co)");

				// Keys that begin with っ give the doubled consonant. GetRomaji tries these longer
				// keys before the single kana.
				FuriDic.Add("っか", "(kka|cca)");
				FuriDic.Add("っき", "kki");
				FuriDic.Add("っく", "(kku|ccu)");
				FuriDic.Add("っけ", "kke");
				FuriDic.Add("っこ", "(kko|cco)");

				FuriDic.Add("さ", "sa");
				FuriDic.Add("し", "(shi|si|ci)");
				FuriDic.Add("す", "su");
				FuriDic.Add("せ", "(se|ce)");
				FuriDic.Add("そ", "so");

				FuriDic.Add("っさ", "ssa");
				FuriDic.Add("っし", "(sshi|ssi|cci)");
				FuriDic.Add("っす", "ssu");
				FuriDic.Add("っせ", "(sse|cce)");
				FuriDic.Add("っそ", "sso");

				FuriDic.Add("た", "ta");
				FuriDic.Add("ち", "(t|ch)i");
				FuriDic.Add("つ", "(tsu|tu)");
				FuriDic.Add("て", "te");
				FuriDic.Add("と", "to");

				FuriDic.Add("った", "tta");
				FuriDic.Add("っち", "tti");
				FuriDic.Add("っつ", "(ttu|ttsu)");
				FuriDic.Add("って", "tte");
				FuriDic.Add("っと", "tto");

				FuriDic.Add("な", "na");
				FuriDic.Add("に", "ni");
				FuriDic.Add("ぬ", "nu");
				FuriDic.Add("ね", "ne");
				FuriDic.Add("の", "no");

				FuriDic.Add("は", "ha");
				FuriDic.Add("ひ", "hi");
				FuriDic.Add("ふ", "(h|f)u");
				FuriDic.Add("へ", "he");
				FuriDic.Add("ほ", "ho");

				FuriDic.Add("っは", "hha");
				FuriDic.Add("っひ", "hhi");
				FuriDic.Add("っふ", "(hhu|ffu)");
				FuriDic.Add("っへ", "hhe");
				FuriDic.Add("っほ", "hho");

				FuriDic.Add("ま", "ma");
				FuriDic.Add("み", "mi");
				FuriDic.Add("む", "mu");
				FuriDic.Add("め", "me");
				FuriDic.Add("も", "mo");

				FuriDic.Add("っま", "mma");
				FuriDic.Add("っみ", "mmi");
				FuriDic.Add("っむ", "mmu");
				FuriDic.Add("っめ", "mme");
				FuriDic.Add("っも", "mmo");

				FuriDic.Add("や", "ya");
				FuriDic.Add("ゆ", "yu");
				FuriDic.Add("よ", "yo");

				FuriDic.Add("っや", "yya");
				FuriDic.Add("っゆ", "yyu");
				FuriDic.Add("っよ", "yyo");

				FuriDic.Add("ら", "ra");
				FuriDic.Add("り", "ri");
				FuriDic.Add("る", "ru");
				FuriDic.Add("れ", "re");
				FuriDic.Add("ろ", "ro");

				FuriDic.Add("っら", "rra");
				FuriDic.Add("っり", "rri");
				FuriDic.Add("っる", "rru");
				FuriDic.Add("っれ", "rre");
				FuriDic.Add("っろ", "rro");

				FuriDic.Add("わ", "wa");
				FuriDic.Add("を", "wo");
				FuriDic.Add("ん", "(nn|n)");

				FuriDic.Add("っわ", "wwa");
				FuriDic.Add("っを", "wwo");

				FuriDic.Add("が", "ga");
				FuriDic.Add("ぎ", "gi");
				FuriDic.Add("ぐ", "gu");
				FuriDic.Add("げ", "ge");
				FuriDic.Add("ご", "go");

				FuriDic.Add("っが", "gga");
				FuriDic.Add("っぎ", "ggi");
				FuriDic.Add("っぐ", "ggu");
				FuriDic.Add("っげ", "gge");
				FuriDic.Add("っご", "ggo");

				FuriDic.Add("ざ", "za");
				FuriDic.Add("じ", "(z|j)i");
				FuriDic.Add("ず", "zu");
				FuriDic.Add("ぜ", "ze");
				FuriDic.Add("ぞ", "zo");

				FuriDic.Add("っざ", "zza");
				FuriDic.Add("っじ", "(zz|jj)i");
				FuriDic.Add("っず", "zzu");
				FuriDic.Add("っぜ", "zze");
				FuriDic.Add("っぞ", "zzo");

				FuriDic.Add("だ", "da");
				FuriDic.Add("ぢ", "di");
				FuriDic.Add("づ", "du");
				FuriDic.Add("で", "de");
				FuriDic.Add("ど", "do");

				FuriDic.Add("っだ", "dda");
				FuriDic.Add("っぢ", "ddi");
				FuriDic.Add("っづ", "ddu");
				FuriDic.Add("っで", "dde");
				FuriDic.Add("っど", "ddo");

				FuriDic.Add("ば", "ba");
				FuriDic.Add("び", "bi");
				FuriDic.Add("ぶ", "bu");
				FuriDic.Add("べ", "be");
				FuriDic.Add("ぼ", "bo");

				FuriDic.Add("っば", "bba");
				FuriDic.Add("っび", "bbi");
				FuriDic.Add("っぶ", "bbu");
				FuriDic.Add("っべ", "bbe");
				FuriDic.Add("っぼ", "bbo");

				FuriDic.Add("ぱ", "pa");
				FuriDic.Add("ぴ", "pi");
				FuriDic.Add("ぷ", "pu");
				FuriDic.Add("ぺ", "pe");
				FuriDic.Add("ぽ", "po");

				FuriDic.Add("っぱ", "ppa");
				FuriDic.Add("っぴ", "ppi");
				FuriDic.Add("っぷ", "ppu");
				FuriDic.Add("っぺ", "ppe");
				FuriDic.Add("っぽ", "ppo");

				FuriDic.Add("ぁ", "(x|l)a");
				FuriDic.Add("ぃ", "(x|l)i");
				FuriDic.Add("ぅ", "(x|l)u");
				FuriDic.Add("ぇ", "(x|l)e");
				FuriDic.Add("ぉ", "(x|l)o");

				FuriDic.Add("っぁ", "(xx|ll)a");
				FuriDic.Add("っぃ", "(xx|ll)i");
				FuriDic.Add("っぅ", "(xx|ll)u");
				FuriDic.Add("っぇ", "(xx|ll)e");
				FuriDic.Add("っぉ", "(xx|ll)o");
				// A lone っ not followed by a listed kana is spelled as a standalone small tsu.
				FuriDic.Add("っ", "(lts|lt|xt)u");

				FuriDic.Add("ゃ", "(x|l)ya");
				FuriDic.Add("ゅ", "(x|l)yu");
				FuriDic.Add("ょ", "(x|l)yo");

				FuriDic.Add("っっ", "(xxt|llt)u");
				FuriDic.Add("っゃ", "(xx|ll)ya");
				FuriDic.Add("っゅ", "(xx|ll)yu");
				FuriDic.Add("っょ", "(xx|ll)yo");

				// Two-kana keys are tried only when one of the kana listed in GetRomaji is
				// followed by a small ゃ, ゅ, ょ, ぁ, ぃ or ぉ.
				FuriDic.Add("きゃ", "kya");
				FuriDic.Add("きゅ", "kyu");
				FuriDic.Add("きょ", "kyo");

				FuriDic.Add("っきゃ", "kkya");
				FuriDic.Add("っきゅ", "kkyu");
				FuriDic.Add("っきょ", "kkyo");

				FuriDic.Add("ぎゃ", "gya");
				FuriDic.Add("ぎゅ", "gyu");
				FuriDic.Add("ぎょ", "gyo");

				FuriDic.Add("っぎゃ", "ggya");
				FuriDic.Add("っぎゅ", "ggyu");
				FuriDic.Add("っぎょ", "ggyo");

				FuriDic.Add("しゃ", "s(h|y)a");
				FuriDic.Add("しゅ", "s(h|y)u");
				FuriDic.Add("しょ", "s(h|y)o");

				FuriDic.Add("っしゃ", "ss(h|y)a");
				FuriDic.Add("っしゅ", "ss(h|y)u");
				FuriDic.Add("っしょ", "ss(h|y)o");

				FuriDic.Add("じゃ", "(j|zy)a");
				FuriDic.Add("じゅ", "(j|zy)u");
				FuriDic.Add("じょ", "(j|zy)o");

				FuriDic.Add("っじゃ", "(jj|zzy)a");
				FuriDic.Add("っじゅ", "(jj|zzy)u");
				FuriDic.Add("っじょ", "(jj|zzy)o");

				FuriDic.Add("ちゃ", "(ch|ty)a");
				FuriDic.Add("ちゅ", "(ch|ty)u");
				FuriDic.Add("ちょ", "(ch|ty)o");

				FuriDic.Add("っちゃ", "(cch|tty)a");
				FuriDic.Add("っちゅ", "(cch|tty)u");
				FuriDic.Add("っちょ", "(cch|tty)o");

				FuriDic.Add("ぢゃ", "dya");
				FuriDic.Add("ぢゅ", "dyu");
				FuriDic.Add("ぢょ", "dyo");

				FuriDic.Add("っぢゃ", "ddya");
				FuriDic.Add("っぢゅ", "ddyu");
				FuriDic.Add("っぢょ", "ddyo");

				FuriDic.Add("にゃ", "nya");
				FuriDic.Add("にゅ", "nyu");
				FuriDic.Add("にょ", "nyo");

				FuriDic.Add("っにゃ", "nnya");
				FuriDic.Add("っにゅ", "nnyu");
				FuriDic.Add("っにょ", "nnyo");

				FuriDic.Add("ひゃ", "hya");
				FuriDic.Add("ひゅ", "hyu");
				FuriDic.Add("ひょ", "hyo");

				FuriDic.Add("っひゃ", "hhya");
				FuriDic.Add("っひゅ", "hhyu");
				FuriDic.Add("っひょ", "hhyo");

				FuriDic.Add("びゃ", "bya");
				FuriDic.Add("びゅ", "byu");
				FuriDic.Add("びょ", "byo");

				FuriDic.Add("っびゃ", "bbya");
				FuriDic.Add("っびゅ", "bbyu");
				FuriDic.Add("っびょ", "bbyo");

				FuriDic.Add("ぴゃ", "pya");
				FuriDic.Add("ぴゅ", "pyu");
				FuriDic.Add("ぴょ", "pyo");

				FuriDic.Add("っぴゃ", "ppya");
				FuriDic.Add("っぴゅ", "ppyu");
				FuriDic.Add("っぴょ", "ppyo");

				FuriDic.Add("みゃ", "mya");
				FuriDic.Add("みゅ", "myu");
				FuriDic.Add("みょ", "myo");

				FuriDic.Add("っみゃ", "mmya");
				FuriDic.Add("っみゅ", "mmyu");
				FuriDic.Add("っみょ", "mmyo");

				FuriDic.Add("りゃ", "rya");
				FuriDic.Add("りゅ", "ryu");
				FuriDic.Add("りょ", "ryo");

				FuriDic.Add("っりゃ", "rrya");
				FuriDic.Add("っりゅ", "rryu");
				FuriDic.Add("っりょ", "rryo");

				FuriDic.Add("ふぁ", "(fa|fuxa|fula)");
				FuriDic.Add("ふぉ", "(fo|fuxo|fulo)");

				FuriDic.Add("っふぁ", "ffa");
				FuriDic.Add("っふぉ", "ffo");

				FuriDic.Add("てぃ", "(thi|texi|teli)");

				FuriDic.Add("ってぃ", "tthi");

				FuriDic.Add("ゐ", "i");
				FuriDic.Add("ゑ", "e");
			}
		}

		/// <summary>
		/// Calls CoUninitialize on the calling thread. Clearing FInitialized stops the finalizer
		/// from calling it a second time.
		/// </summary>
		public void Dispose() {
			if (FInitialized) {
				ImeLanguage.CoUninitialize();
				FInitialized = false;
			}
		}

		/// <summary>
		/// The finalizer runs on the finalizer thread, where CoUninitialize would not pair with the
		/// thread that called CoInitialize, so it runs only on that thread. An instance dropped
		/// without Dispose leaves its thread's COM initialized.
		/// </summary>
		~ImeLanguage() {
			if (FInitialized && System.Threading.Thread.CurrentThread.ManagedThreadId == FThreadId) {
				ImeLanguage.CoUninitialize();
			}
		}

		private static Dictionary<string, string> FuriDic;

		/// <summary>
		/// Returns a lowercase pattern for the reading of str, or "" when str or its reading is
		/// empty. For example, the reading きょう maps き+ょ to "kyo" and う to "u", giving "kyou". The
		/// reading かっぱ gives "(ka|ca)ppa".
		/// </summary>
		public string GetRomaji(string str) {
			if (string.IsNullOrEmpty(str)) {
				return "";
			}
			str = GetYomi(str);
			if (string.IsNullOrEmpty(str)) {
				return "";
			}
			// Narrow converts full-width characters to their half-width forms, so full-width
			// letters and digits become ASCII before the loop.
			str = Strings.StrConv(str, VbStrConv.Narrow);
			int len = str.Length;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < len; i++) {
				char c = str[i];
				// After the width conversion, U+FF70 is written as '-' and U+FF64 as ','.
				if (c == '\uFF70') {
					sb.Append('-');
				}
				else if (c == '\\') {
					sb.Append(@"\\");
				}
				else if (c == '(') {
					sb.Append(@"\(");
				}
				else if (c == ')') {
					sb.Append(@"\)");
				}
				else if (c == '\uFF64') {
					sb.Append(',');
				}
				else if (c < 'ぁ' || c > 'ん') {
					sb.Append(c);
				}
				else {
					string k;
					// Finds the longest match at っ: three kana, then two, then one. For example,
					// っきゃ matches the three-kana key and gives "kkya" with i += 2. With only two
					// characters left, っぱ gives "ppa".
					if (c == 'っ') {
						if (i + 2 < len) {
							k = str.Substring(i, 3);
							if (FuriDic.ContainsKey(k)) {
								sb.Append(FuriDic[k]);
								i += 2;
								continue;
							}
						}
						if (i + 1 < len) {
							k = str.Substring(i, 2);
							if (FuriDic.ContainsKey(k)) {
								sb.Append(FuriDic[k]);
								i += 1;
								continue;
							}
						}

						k = c.ToString();
						if (FuriDic.ContainsKey(k)) {
							sb.Append(FuriDic[k]);
							continue;
						}
					}
					else if (i + 1 < len && (c == 'き' || c == 'し' || c == 'ち' || c == 'に' || c == 'ひ' || c == 'み' || c == 'り' || c == 'ぎ' || c == 'じ' || c == 'ぢ' || c == 'び' || c == 'ぴ' || c == 'ふ' || c == 'て')) {
						char c2 = str[i + 1];
						switch (c2) {
							case 'ゃ':
							case 'ゅ':
							case 'ょ':
							case 'ぁ':
							case 'ぃ':
							case 'ぉ':
								k = str.Substring(i, 2);
								if (FuriDic.ContainsKey(k)) {
									sb.Append(FuriDic[k]);
									i += 1;
									continue;
								}
								break;
							default:
								break;
						}
					}

					// This is the fallback for a single kana. A kana in range but missing from the
					// table, such as ゎ, adds nothing.
					if (FuriDic.ContainsKey(c.ToString())) {
						sb.Append(FuriDic[c.ToString()]);
					}
				}
			}
			// ToLower also lowers any letters that were copied through unchanged.
			return sb.ToString().ToLower();
		}

		/// <summary>
		/// Returns the reading that MSIME.Japan gives for str, or an empty string on any failure.
		/// A failure leaves this instance's COM initialization in place, so later calls can succeed.
		/// The input method object and the result block are released before returning.
		/// </summary>
		public string GetYomi(string str) {
			string yomi = string.Empty;
			System.Guid clsid;
			// Any failure here returns the empty string without creating anything.
			int result = CLSIDFromString("MSIME.Japan", out clsid);
			if (result != S_OK) {
				return yomi;
			}

			// This is the same IID as the IFELanguage attribute, so the returned pointer is
			// already that interface.
			System.Guid iid_ifelanguage = new System.Guid("019F7152-E6DB-11D0-83C3-00C04FDDB82E");

			System.IntPtr pUnknown;
			result = ImeLanguage.CoCreateInstance(
								clsid,
								System.IntPtr.Zero,
								CLSCTX_SERVER,
								iid_ifelanguage,
								out pUnknown);
			if (result != S_OK) {
				// Writes the system text for the failing HRESULT to the console; see GetMessage.
				System.Console.WriteLine(ImeLanguage.GetMessage(result));
				return yomi;
			}

			// GetObjectForIUnknown wraps the pointer and adds its own reference. Release then
			// drops the reference from CoCreateInstance, and the wrapper keeps the object alive.
			var felanguage = System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(pUnknown) as IFELanguage;
			Marshal.Release(pUnknown);

			// Open has to succeed before GetJMorphResult. After that, every exit path calls Close
			// and then ReleaseComObject.
			result = felanguage.Open();
			if (result != S_OK) {
				Marshal.ReleaseComObject(felanguage);
				return yomi;
			}

			System.IntPtr pp;
			// The length is passed in UTF-16 code units. No per-character info is supplied, and pp
			// receives the result block.
			result = felanguage.GetJMorphResult(
								FELANG_REQ_REV,
								FELANG_CMODE_NOINVISIBLECHAR | FELANG_CMODE_PINYIN,
								str.Length,
								str,
								System.IntPtr.Zero,
								out pp);
			if (result != S_OK || pp == System.IntPtr.Zero) {
				felanguage.Close();
				Marshal.ReleaseComObject(felanguage);
				return yomi;
			}

			// Reads the output string pointer and its length from the result block. They follow the
			// 4-byte size, each aligned to a pointer: offsets 4 and 8 in a 32-bit process, 8 and 16
			// in a 64-bit one.
			yomi = Marshal.PtrToStringUni(Marshal.ReadIntPtr(pp, System.IntPtr.Size), Marshal.ReadInt16(pp, 2 * System.IntPtr.Size));
			// PtrToStringUni has already copied the text into a managed string, so the block can
			// be freed before returning.
			Marshal.FreeCoTaskMem(pp);
			felanguage.Close();
			Marshal.ReleaseComObject(felanguage);
			return yomi;
		}

		/// <summary>
		/// Splits a pattern at parentheses into segments and drops empty ones. A backslash makes
		/// the next character literal. For example, "s(h|y)a" gives ["s", "h|y", "a"], and "\("
		/// gives "(". A trailing lone backslash is kept as itself.
		/// </summary>
		private string[] Split(string str) {
			List<string> list = new List<string>();
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < str.Length; i++) {
				char c = str[i];
				if (c == '\\' && i + 1 < str.Length) {
					builder.Append(str[i + 1]);
					i++;
				}
				else if (c == '(' || c == ')') {
					if (builder.Length > 0) {
						list.Add(builder.ToString());
						builder.Length = 0;
					}
				}
				else {
					builder.Append(c);
				}
			}
			if (builder.Length > 0) {
				list.Add(builder.ToString());
			}
			return list.ToArray();
		}

		/// <summary>
		/// Returns true when str is a prefix of some spelling the pattern allows. Each segment's
		/// alternatives are tried in order. An alternative shorter than the remaining str must
		/// prefix it and is consumed. Otherwise the alternative must start with str, which ends the
		/// match as true. For example, "(ka|ca)ppa" against "cap": "ca" consumes, leaving "p", and
		/// "ppa" starts with "p", so the result is true. An empty str returns true at the first
		/// non-empty segment.
		/// </summary>
		public bool StartsWith(string regex, string str) {
			if (string.IsNullOrEmpty(regex)) {
				return false;
			}
			foreach (string s in Split(regex)) {
				if (string.IsNullOrEmpty(s)) {
					continue;
				}
				string[] sa = s.Split('|');
				bool find = false;
				foreach (string s2 in sa) {
					if (str.Length > s2.Length) {
						if (str.StartsWith(s2)) {
							str = str.Substring(s2.Length);
							find = true;
							break;
						}
					}
					else {
						if (s2.StartsWith(str)) {
							return true;
						}
					}
				}
				// None of the alternatives fits the remaining str, so the pattern cannot match.
				if (!find) {
					return false;
				}
			}
			// This line is reached with nonempty str when str runs past the whole pattern (for
			// example "kyouu" against "kyou"), so the result is false.
			return (str.Length == 0);
		}

		/// <summary>
		/// Uses a 512-character buffer and language 0 so the system chooses the language. Returns
		/// "Unknown" when FormatMessage writes nothing.
		/// </summary>
		public static string GetMessage(int errorCode) {
			StringBuilder lpBuffer = new StringBuilder(512);
			int len = ImeLanguage.FormatMessage(
				ImeLanguage.FORMAT_MESSAGE_IGNORE_INSERTS | ImeLanguage.FORMAT_MESSAGE_FROM_SYSTEM | ImeLanguage.FORMAT_MESSAGE_ARGUMENT_ARRAY,
				System.IntPtr.Zero, errorCode, 0, lpBuffer,
				lpBuffer.Capacity, System.IntPtr.Zero);
			if (len != 0) {
				return lpBuffer.ToString();
			}
			return "Unknown";
		}
	}
}
