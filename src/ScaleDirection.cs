namespace RalvoDor.MSO7000X.Touch
{
    /// <summary>
    /// 触控缩放的方向
    /// </summary>
    public enum ScaleDirection { Both, Horizontal, Veritcal }
}
