namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// Элемент выпадающего списка: показываемый текст и сохраняемое значение.
    /// </summary>
    public class TextAndValueItem
    {
        public string text;
        public string value;

        public TextAndValueItem(string text, string value)
        {
            this.text = text;
            this.value = value;
        }

        public override string ToString() { return text; }
    }
}
