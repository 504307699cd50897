/*
 * Describes resource entries and a list of them, and works out each entry's display name and
 * absolute paths from its stored fields. Inner entries return their stored paths. Desktop-file
 * entries return the path as is. Other entries are combined with Unity's persistent data path.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

#region Map
public class MapSchema
{
  public List<ResItem> lists = new List<ResItem>();
}

/// <summary>
/// 资源
/// </summary>
public class ResItem
{
  /// <summary>
  /// 是否内置
  /// </summary>
  public bool isInner;

  /// <summary>
  /// 展示名
  /// </summary>
  public string name;

  public string showName
  {
    get
    {
      if (string.IsNullOrEmpty(modelName)) return name;
      return modelName;
    }
  }

  /// <summary>
  /// 资源相对路径（内置）
  /// </summary>
  public string headResUrl;

  /// <summary>
  /// 资源绝对全路径
  /// </summary>
  public string fullResUrl
  {
    get
    {
      if (isInner) return resUrl;

      if (resItemSaveType == ResItemSaveType.DESKTOP_FILE)
        return resUrl;
      else
        return Path.Combine(Application.persistentDataPath, resUrl);
    }
  }

  /// <summary>
  /// 资源头像绝对全路径
  /// </summary>
  public string fullHeadResUrl
  {
    get
    {
      if (isInner) return headResUrl;

      if (string.IsNullOrEmpty(headResUrl))
      {
        // Reading the getter stores the derived value, so later reads reuse it. For example, a
        // resUrl of "avatars/a" yields "avatars/a_head.png".
        headResUrl = resUrl + "_head.png";
      }
      if (resItemSaveType == ResItemSaveType.DESKTOP_FILE)
        return headResUrl;
      else
        return Path.Combine(Application.persistentDataPath, headResUrl);
    }
  }

  /// <summary>
  /// 资源路径
  /// </summary>
  public string resUrl;

  /// <summary>
  /// 资源保存类型
  /// </summary>
  public ResItemSaveType resItemSaveType;

  public string modelName;
  public int resSubType;
}
#endregion
