/*
 * Counts Progress toward a Target, holds layout sizes for derived boards, and turns small integer
 * values into display text plus an options byte through the injected StringLookup delegate.
 * Subclasses use this to build button captions and status text.
 */
namespace CardGame {
	using System.Collections;
	using System.Windows.Forms;
	class PuzzleBase {
		internal int ColumnCount, Padding, MaxHeight;
		internal int MaxLength, MinLength;
		internal int Step;
		protected int Target, Progress;
		internal string Prefix;
		protected StringLookup Lookup;
		protected bool IsActive;
		protected PuzzleBase(StringLookup lookup) {
			Lookup = lookup;
		}
		string ActiveText {
			get {
				if (!IsActive) {
					return "";
				}
				return Lookup(
					4);
			}
		}
		internal virtual int Capacity {
			get {
				return Target;
			}
		}
		internal bool IsIncomplete {
			get {
				// True until Progress equals Target exactly. Advance only ever increments, so
				// going past Target makes this true again.
				return (!(Progress == Target));
			}
		}
		internal virtual void Advance() {
			Progress++;
		}
		internal virtual void ApplyOffset(int offset,
			ref ArrayList values) {
		}
		/// <summary>
		/// Shifts 1 left bit times, so bit 3 gives 8. A zero or negative bit gives 1.
		/// </summary>
		protected static int ComputeMask(int bit) {
			int mask = 1;
			for (int i = 0; i < bit; i++) {
				mask <<= 1;
			}
			return mask;
		}
		internal virtual void UpdateSelection() {
		}
		string ReadDefaultText(out byte options) {
			options = 63;
			return Lookup(
					5);
		}
		/// <summary>
		/// Text starts as Lookup(3) and options as 1. Values 7 to 9 keep options 1 and return
		/// ActiveText, which is empty while inactive. Values 10 and 11 return the default text with
		/// options 63.
		/// </summary>
		protected string ReadText(out byte options, int value) {
			string text = Lookup(3);
			options = 1;
			switch (value) {
				case 0:
					options = 65;
					text += Lookup(8);
					break;
				case 6:
					options = 127;
					text = Lookup(7);
					break;
				case 7:
				case 8:
				case 9:
					return ActiveText;
				case 10:
				case 11:
					return ReadDefaultText(out options);
				default:
					// For example, value 3 gives 64 + 8 = 72.
					options = (byte)(
						64 + ComputeMask(value));
					switch (value) {
						case 1:
							text += Prefix;
							break;
						case 2:
							text += Lookup(1);
							break;
						case 3:
							text += Lookup(
								2);
							break;
						case 4:
							text += Lookup(6);
							break;
						case 5:
							text += Lookup(18);
							break;
					}
					break;
			}
			return text;
		}
		internal delegate string StringLookup(short key);
	}
}
