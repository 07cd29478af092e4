// Stand-in for the generated program's runtime, which cannot be had here: settings, reorganization
// driver, context, procedure base, messages and the event log, with only the members that the
// program calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using GeneXus.Data;
using GeneXus.Data.NTier;

namespace GeneXus.Configuration
{
   public static class Config
   {
      /// <summary>The settings file, relative to the program's folder.</summary>
      public static string ConfigFileName = "";
   }
}

namespace GeneXus.Reorg
{
   public abstract class GXReorganization
   {
      public ArrayList ReorgLog = new ArrayList();

      public void AddMsg(string message, object data)
      {
         ReorgLog.Add(message);
         Console.WriteLine(message);
      }

      public void NotifyEnd()
      {
         Console.WriteLine("Reorganization ended.");
      }

      public void NotifyError()
      {
         Console.WriteLine("Reorganization failed.");
         Environment.ExitCode = 1;
      }

      public bool IsBadImageFormatException(Exception e)
      {
         for ( ; e != null; e = e.InnerException)
            if (e is BadImageFormatException)
               return true;
         return false;
      }

      public abstract void ExecForm();
   }
}

namespace GeneXus.Application
{
   public interface IGxContext
   {
      int Gx_err { get; set; }
      IGxDataStore GetDataStore(string name);
      void SetDefaultTheme(string theme);
      void SetSubmitInitialConfig(IGxContext context);
      void CommitDataStores(string name, IDataStoreProvider provider);
      void CloseConnections();
   }

   public class GxContext : IGxContext
   {
      public Dictionary<string, IGxDataStore> DataStores = new Dictionary<string, IGxDataStore>();
      public string Theme = "";
      public int Gx_err { get; set; }

      public IGxDataStore GetDataStore(string name) => DataStores[name];

      public void SetDefaultTheme(string theme)
      {
         Theme = theme;
      }

      /// <summary>Copies the submitter's settings; the connections stay this context's own.</summary>
      public void SetSubmitInitialConfig(IGxContext context)
      {
         Theme = ((GxContext)context).Theme;
      }

      public void CommitDataStores(string name, IDataStoreProvider provider)
      {
         foreach (IGxDataStore store in DataStores.Values)
            store.Commit();
      }

      /// <summary>Closes the connections; what was not committed is rolled back.</summary>
      public void CloseConnections()
      {
         foreach (IGxDataStore store in DataStores.Values)
            store.Close();
      }
   }
}

namespace GeneXus.Procedure
{
   using GeneXus.Application;

   public abstract class GXProcedure
   {
      protected IGxContext context;
      protected bool IsMain;

      public virtual void initialize() { }

      public virtual void cleanup() { }

      /// <summary>Never ends the process: the steps also run inside callers.</summary>
      protected void ExitApp() { }

      /// <summary>Wraps a callback so that it runs with the calling thread's culture.</summary>
      protected WaitCallback PropagateCulture(WaitCallback callback)
      {
         CultureInfo culture = CultureInfo.CurrentCulture, uiCulture = CultureInfo.CurrentUICulture;
         return state =>
         {
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = uiCulture;
            callback(state);
         };
      }
   }
}

namespace GeneXus.Resources
{
   public static class GXResourceManager
   {
      static readonly Dictionary<string, string> messages = new Dictionary<string, string>
      {
         { "GXM_noupdate", "The record could not be written: its key is already there." },
      };

      public static string GetMessage(string id) => messages[id];
   }
}

namespace GeneXus.Utils
{
   public static class GXUtil
   {
      /// <summary>There is no event log here: the entry goes to standard error.</summary>
      public static void SaveToEventLog(string source, Exception e)
      {
         Console.Error.WriteLine(source + ": " + e);
      }
   }
}
