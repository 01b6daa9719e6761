using System.IO;
using System.Windows.Forms;
using Xunit;
using static Tests.Lisp;

namespace Tests
{
    public class SystemTests
    {
        [Fact]
        public void HexToInt()
        {
            Assert.Equal("26", Eval("(gc-HexToInt \"1A\")"));
            Assert.Equal("-1", Eval("(gc-HexToInt \"FFFFFFFF\")"));
        }

        [Fact]
        public void HexToIntErrors()
        {
            Assert.Equal("; erreur: chaîne hexadécimale non valide", Eval("(gc-HexToInt \"1G\")"));
            Assert.Equal("; erreur: chaîne hexadécimale non valide", Eval("(gc-HexToInt \"100000000\")"));
            Assert.Equal("; erreur: Nombre d'arguments insuffisant", Eval("(gc-HexToInt)"));
            Assert.Equal("; erreur: Nombre d'arguments trop important", Eval("(gc-HexToInt \"1\" \"2\")"));
            Assert.Equal("; erreur: Type d'argument incorrect: stringp 26", Eval("(gc-HexToInt 26)"));
        }

        [Fact]
        public void IntToHex()
        {
            Assert.Equal("\"11170\"", Eval("(gc-IntToHex 70000)"));
            Assert.Equal("\"FFFF7FFF\"", Eval("(gc-IntToHex -32769)"));
            // A number that fits 16 bits comes as an Int16, which the function refuses.
            Assert.Equal("; erreur: Type d'argument incorrect: fixnump 255", Eval("(gc-IntToHex 255)"));
        }

        [Fact]
        public void DriveFormat()
        {
            Assert.Equal("\"" + new DriveInfo("/").DriveFormat + "\"", Eval("(gc-DriveFormat \"/\")"));
            Assert.StartsWith("; erreur:", Eval("(gc-DriveFormat nil)"));
        }

        [Fact]
        public void MessageBoxReturnsTheButton()
        {
            AnswerDialog(f => Control<Button>(f, b => b.Text == "No").PerformClick());
            Assert.Equal("7", Eval("(gc-msgbox \"Continuer ?\" \"Titre\" 4 32)"));
            AnswerDialog(f => Control<Button>(f, b => b.Text == "OK").PerformClick());
            Assert.Equal("1", Eval("(gc-msgbox \"Bonjour\")"));
            Assert.Equal("; erreur: Nombre d'arguments trop important", Eval("(gc-msgbox \"a\" \"b\" 0 0 0)"));
            Assert.Equal("; erreur: Type d'argument incorrect: fixnump x", Eval("(gc-msgbox \"a\" \"b\" \"x\")"));
        }

        [Fact]
        public void FileDialog()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gc-files")).FullName;
            File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
            File.WriteAllText(Path.Combine(dir, "b.txt"), "b");
            var call = "(gc-getfiledlg \"Ouvrir\" \"" + dir + "\" \"Texte (*.txt)|*.txt\"";

            AnswerDialog(f => Choose(f, "a.txt"));
            Assert.Equal("\"" + Path.Combine(dir, "a.txt") + "\"", Eval(call + ")"));
            AnswerDialog(f => Choose(f, "\"a.txt\" \"b.txt\""));
            Assert.Equal("(\"" + Path.Combine(dir, "a.txt") + "\" \"" + Path.Combine(dir, "b.txt") + "\")", Eval(call + " T)"));
            AnswerDialog(f => Control<Button>(f, b => b.Text == "Cancel").PerformClick());
            Assert.Equal("nil", Eval(call + ")"));
            Assert.Equal("; erreur: Nombre d'arguments insuffisant", Eval("(gc-getfiledlg \"Ouvrir\" \"/tmp\")"));
        }

        private static void Choose(Form dialog, string names)
        {
            Control<ComboBox>(dialog, c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = names;
            Control<Button>(dialog, b => b.Text == "Open").PerformClick();
        }

        [Fact]
        public void FolderDialog()
        {
            var dir = Path.GetTempPath().TrimEnd('/');
            AnswerDialog(f => Control<Button>(f, b => b.Text == "OK").PerformClick());
            Assert.Equal("\"" + dir + "\"", Eval("(gc-getfolderdlg \"Dossier\" \"" + dir + "\" T)"));
            AnswerDialog(f => Control<Button>(f, b => b.Text == "Cancel").PerformClick());
            Assert.Equal("nil", Eval("(gc-getfolderdlg \"Dossier\" \"" + dir + "\")"));
        }

        [Fact]
        public void Clipboard()
        {
            Assert.Equal("\"du texte\"", Eval("(gc-CopyToClipBoard \"du texte\")"));
            Assert.Equal("\"du texte\"", Eval("(gc-TextFromClipBoard)"));
            Assert.Equal("; erreur: Nombre d'arguments trop important", Eval("(gc-TextFromClipBoard 1)"));
            System.Windows.Forms.Clipboard.Clear();
            Assert.Equal("nil", Eval("(gc-TextFromClipBoard)"));
            Assert.Equal("; erreur: Type d'argument incorrect: stringp 1", Eval("(gc-CopyToClipBoard 1)"));
        }
    }
}
