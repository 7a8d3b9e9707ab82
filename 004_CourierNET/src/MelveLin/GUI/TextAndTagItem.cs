namespace MelveLin.GUI
{
    /// <summary>Элемент списка: показываемый текст и связанный с ним объект</summary>
    public class TextAndTagItem
    {
        public string Text;
        public object Tag;

        public TextAndTagItem(string text, object tag)
        {
            Text = text;
            Tag = tag;
        }

        public override string ToString() { return Text; }
    }
}
