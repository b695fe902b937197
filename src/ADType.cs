/// <summary>
/// 广告接口的类型，目前有的是广告AD,退出AD, 广告视频AD
/// </summary>
public enum ADType
{
    /// <summary>
    /// Ad interface kinds, naming the plain, exit and video ad interfaces.
    /// </summary>
    广告接口,
    退出接口,
    广告视频接口
}
