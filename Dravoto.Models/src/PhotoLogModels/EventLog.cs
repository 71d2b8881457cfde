/*
 * Holds one log record as plain settable properties: a numeric id, the time logged, and the
 * thread, level, logger, message and exception text.
 */
using System;
using System.Collections.Concurrent;
using SQLite;

using Dravoto.Models.Lib;
using Dravoto.Models.Lib.Extensions;
using Dravoto.Models.JobModels;
using Dravoto.Models.VocabularyModels;


namespace Dravoto.Models.PhotoLogModels
{
  public class EventLog
  {
    public int Id { get; set; }
    public DateTime LogDate { get; set; }
    public string Thread { get; set; }
    public string LogLevel { get; set; }
    public string Logger { get; set; }
    public string Message { get; set; }
    public string Exception { get; set; }
  }
}
