/*
 * Offers a one-shot choice among bitmask flags. BuildButtons lays out one button per candidate
 * value across two panels. A click flips that value's bit in row 0, records it as selected,
 * refreshes the shared status text, disposes the panels and fires the completion callback. The
 * masks rows feed IsSet, FindNextValid, PickRandomValue and EvaluateState, which derive the
 * candidates, random picks and the solved, partial and blocked flags.
 */
namespace CardGame {
    using System.Collections;
    using System.Drawing;
    using System.Windows.Forms;
    class PuzzleBoard : PuzzleBase {
        internal bool IsSolved;
        int selected;
        CompletionCallback callback;
        internal bool IsBlocked;
        internal Control TopPanel, BottomPanel;
        /// <summary>
        /// Each of the three rows starts at 2047, with bits 0 through 10 all set.
        /// </summary>
        int[] masks = new int[] {
            2047, 2047, 2047
        };
        internal bool IsPartial;
        /// <summary>
        /// Maps button text back to its value for the click handler. Hashtable.Add throws if two
        /// candidates produce the same text.
        /// </summary>
        Hashtable valueByText = new Hashtable();
        internal PuzzleBoard(CompletionCallback onComplete, StringLookup lookup) :
            base(lookup) {
                ColumnCount = 8;
                Padding = 4;
                MaxHeight = 20;
                MaxLength = 40;
                MinLength = 5;
                Step = 10;
                Target = 33;
                callback = onComplete;
            }
        internal void BuildButtons() {
            IsActive = true;
            TopPanel = new Control();
            TopPanel.Size = new Size(120, 120);
            BottomPanel = new Control();
            BottomPanel.Size = new Size(120, 96);
            ArrayList arrayList = BuildCandidates(0);
            Point point, origin = new Point(0, 0);
            point = origin;
            Control panel = TopPanel;
            foreach (int num in arrayList) {
                byte options;
                string text = ReadText(out options, num);
                bool isSet = IsSet(0, num);
                Control control = H.HandRenderer.CreateButton(text, isSet, 120);
                valueByText.Add(text, num);
                control.Font = new Font(control.Font.Name, 11f, FontStyle.Italic);
                control.Click += OnButtonClick;
                // The first candidate above 4 moves placement into BottomPanel and restarts at the
                // origin. Each later button stays there, 24 pixels below the previous one.
                if (panel.Equals(TopPanel) && num > 4) {
                    panel = BottomPanel;
                    point = origin;
                }
                control.Location = point;
                point.Y += 24;
                panel.Controls.Add(control);
            }
        }
        internal bool IsSet(int row, int value) {
            int num = PuzzleBase.ComputeMask(value);
            return ((masks[row] & num) == num);
        }
        internal override int Capacity {
            get {
                return 11;
            }
        }
        /// <summary>
        /// Puts 0 in front of the K(6) list, then appends the first set value after 6 (or 9 if none
        /// is set) and finally 10. EvaluateState reads this list up to position 8.
        /// </summary>
        ArrayList BuildCandidates(int row) {
            int next = 6;
            ArrayList arrayList = D.CardGameBase.K(next);
            arrayList.Insert(0, 0);
            FindNextValid(row, ref next);
            arrayList.Add(next);
            arrayList.Add(10);
            return arrayList;
        }
        /// <summary>
        /// Tests value+1 upward, stopping at a set bit or at 9. For example, starting from 6 with
        /// bit 7 clear and bit 8 set, value ends at 8 and true is returned. Starting at 9 or more
        /// leaves value unchanged and returns false.
        /// </summary>
        internal bool FindNextValid(int row, ref int value) {
            bool found = false;
            while ((value < 9) && !found) {
                value++;
                found = IsSet(row, value);
            }
            return found;
        }
        internal override void ApplyOffset(int offset, ref ArrayList values) {
            values[selected] = (int)values[selected] + offset;
        }
        void OnButtonClick(object sender, System.EventArgs e) {
            IsActive = false;
            Control control = (Control)sender;
            // This lookup has to run before the Clear below, which empties the map used to resolve
            // the clicked button.
            ToggleBit(0, System.Convert.ToInt32(valueByText[control.Text]));
            valueByText.Clear();
            UpdateSelection();
            TopPanel.Dispose();
            BottomPanel.Dispose();
            callback();
        }
        internal override void UpdateSelection() {
            Solitaire.GameState.StatusText = ReadText(out Solitaire.GameState.Options, selected);
        }
        internal void ToggleBit(int row, int value) {
            selected = value;
            // XOR flips a single flag: 2047 with value 3 becomes 2039, and a second toggle
            // restores it.
            masks[row] ^= PuzzleBase.ComputeMask(value);
        }
        internal void CheckBlocked() {
            // A pick of 11, returned when row 2 has no set candidates, also counts as blocked.
            IsBlocked = PickRandomValue(2, 10) > 6;
        }
        internal int PickRandomValue(int row, int count) {
            ArrayList arrayList = D.CardGameBase.K(count);
            arrayList.Insert(0, 0);
            int num = masks[row];
            int num2 = 1;
            for (int i = 0; i < (count + 1); i++) {
                if ((num & num2) != num2) {
                    arrayList.Remove(i);
                }
                num2 <<= 1;
            }
            if (0 == arrayList.Count) {
                return 11;
            }
            // Seeding with the mask means repeated calls on an unchanged row return the same
            // value.
            System.Random random = new System.Random(num);
            return (int)arrayList[random.Next(arrayList.Count)];
        }
        internal bool EvaluateState(int row) {
            ArrayList list = BuildCandidates(row);
            int index, value;
            for (index = 0; index < list.Count; index++) {
                value = (int)list[index];
                // Replacing in place keeps each flag at its candidate's position.
                list.RemoveAt(index);
                list.Insert(index, IsSet(row, value));
            }
            bool anySet = false;
            bool lastSet = (bool)list[8];
            for (int i = 0; i < 7; i++) {
                if ((bool)list[i]) {
                    anySet = true;
                    break;
                }
            }
            // Partial when position 1, 5, 6 or 8 is set. Solved when none of the first seven
            // positions is set, or when positions 7 and 8 are both clear. IsBlocked changes only
            // when solved, and then means none of the first seven were set.
            IsPartial = (lastSet || (bool)list[1] || (bool)list[5] ||
                (bool)list[6]);
            IsSolved = (!anySet || (!lastSet && !(bool)list[7]));
            if (IsSolved) {
                IsBlocked = (!anySet);
            }
            return IsSolved;
        }
        internal delegate void CompletionCallback();
    }
}
