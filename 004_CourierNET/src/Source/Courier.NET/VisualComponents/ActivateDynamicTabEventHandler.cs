namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// событие активации динамической вкладки
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="TabIndex"></param>
    public delegate void ActivateDynamicTabEventHandler(object sender, int TabIndex);
}
