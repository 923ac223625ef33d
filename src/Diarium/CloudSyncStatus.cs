/*
 * Holds a database write time, a sync status and a time difference.
 */
using System;

namespace Diarium;

public class CloudSyncStatus {
  public DateTime DbLastWriteTime    { get; set; }
  public SyncStatus SyncStatus       { get; set; }
  public TimeSpan TimeDiff           { get; set; }

}
