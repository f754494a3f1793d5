/*
 * Assigns each public asset a unique nonzero id from a shared counter and registers it in a static
 * table, which Find<T> searches by id and type until Kill removes the asset.
 */
using System.Collections.Generic;

namespace aldeTor.Assets
{
  public class Asset
  {
    public uint id;
    public string name;

    static uint next_id = 0;
    static Dictionary<uint, Asset> assets_by_id = null;

    static public string root_path = null;

    void AssignId()
    {
      if (assets_by_id == null)
        assets_by_id = new Dictionary<uint, Asset>();

      next_id++;
      id = next_id;
      assets_by_id[id] = this;
    }

    /// <summary>
    /// Private assets keep id 0, which the counter never issues, so they are never registered or
    /// found.
    /// </summary>
    public Asset(bool private_asset)
    {
      if (private_asset == false)
        AssignId();
      else
        id = 0;
    }

    public Asset()
      : this(false)
    {
    }

    public void Kill()
    {
      Release();
      if (id != 0)
      {
        assets_by_id.Remove(id);
      }
    }

    static public bool Find<T>(uint id, ref T asset) where T : Asset
    {
      // False when the id is unknown or the asset is not a T.
      asset = null;
      Asset at;
      if (assets_by_id.TryGetValue(id, out at))
      {
        if (at is T)
        {
          asset = at as T;
          return true;
        }
      }
      return false;
    }

    static public void SetRootPath(string path)
    {
      root_path = path;
    }

    public virtual bool Initialize() { return true; }

    public virtual void Release() { }
  }
}
