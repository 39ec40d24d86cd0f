/// <summary>
/// 翻页动画完成后的回调
/// </summary>
public delegate void ChangePageAmimationOnCompleteEvent();
