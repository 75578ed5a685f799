/*
 * Helps a console program run as a single instance: it parses the command line, takes a named
 * mutex shared across sessions, logs errors and sets exit code 1. Dispose releases the mutex only
 * if AcquireMutex took it.
 */
using NLog;
using System;
using System.Reflection;
using System.Threading;

namespace WELVANIX.Common {
  public class ConsoleApp : IDisposable {

    static private Logger _log = LogManager.GetCurrentClassLogger();

    private Mutex _mutex;

    public CommandLineParser CommandLineParser { get; private set; }

    public ConsoleApp(String[] args) {
      CommandLineParser = new CommandLineParser(args);
    }

    /// <summary>
    /// Takes the system-wide mutex named after the program: false when another instance holds it
    /// </summary>
    public Boolean AcquireMutex() {
      String name = Assembly.GetEntryAssembly().GetName().Name;
      // The Global\ prefix makes the mutex one per machine rather than one per user session, so
      // instances in other sessions also block.
      _mutex = new Mutex(false, "Global\\" + name);
      try {
        if(_mutex.WaitOne(0))
          return true;
      } catch(AbandonedMutexException) {
        // This wait still acquires a mutex that its holder abandoned, so the run goes on.
        return true;
      }

      _mutex.Dispose();
      _mutex = null;
      _log.Warn("{0} is already running", name);
      return false;
    }

    public void HandleException(Exception ex) {
      _log.Error(ex);
      Environment.ExitCode = 1;
    }

    public void Dispose() {
      if(_mutex != null) {
        // ReleaseMutex throws unless it is called on the thread that took the mutex, so Dispose
        // must run on that thread.
        _mutex.ReleaseMutex();
        _mutex.Dispose();
        _mutex = null;
      }
    }
  }
}
