namespace Leader.Entity
{
    /// <summary>
    /// 項目狀態
    /// </summary>
    public enum ItemStatus
    {
        /// <summary>無效</summary>
        Disabled = 0,
        /// <summary>正常</summary>
        Active = 1,
        /// <summary>隱藏</summary>
        Hidden = 2,
        /// <summary>刪除</summary>
        Deleted = -1,
    }
}
