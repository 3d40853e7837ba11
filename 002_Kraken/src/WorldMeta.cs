/*
 * Serializable record that holds only a file name.
 */
using System;

[Serializable]
public class WorldMeta
{
  public string filename;
}
