namespace MelveLin.util
{
    /// <summary>
    /// Элемент выпадающего списка: показываемый текст и значение, которое пишется в документ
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

        public override string ToString()
        {
            return text;
        }
    }
}
