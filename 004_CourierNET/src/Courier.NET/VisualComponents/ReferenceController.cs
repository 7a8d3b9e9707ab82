namespace Courier.NET.VisualComponents
{
    /// <summary>
    /// Категории справочников, об изменении которых извещаются поля формы (VisualComponentUtils.refreshAfterReferenceUpdate).
    /// </summary>
    public static class ReferenceController
    {
        /// <summary>изменен справочник коммерческих организаций (контрагентов)</summary>
        public const string COMMERCIAL_ORG_MODIFIED = "COMMERCIAL_ORG";
    }
}
