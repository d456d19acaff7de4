using System.Windows.Forms;

namespace FootageVideoConverter
{
    /// <summary>
    /// The program's message box: a plain MessageBox with an OK button.
    /// </summary>
    class MyMessageBox
    {
        public enum Type
        {
            Message = 0,
        }

        public static DialogResult show(Type type, string text, string caption)
        {
            return MessageBox.Show(text, caption);
        }
    }
}
