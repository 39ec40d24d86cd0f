using System.Collections.Generic;

/// <summary>
/// 查找工具
/// </summary>
public static class SearchTool
{
    /// <summary>
    /// The item with that Id, or a new empty item when none has it.
    /// </summary>
    public static T SearchData<T>(List<T> list, string id) where T : ProductMenuData, new()
    {
        T item = list.Find(data => data.Id == id);
        return item ?? new T();
    }
}
