/*
 * Runs the reorg step, reports success or failure through the GXReorganization notifications, and
 * returns the collected reorg log; errors other than a bad image format are logged as messages
 * instead of propagating.
 */
using System;
using GeneXus.Configuration;
using GeneXus.Reorg;
using System.Collections;
namespace Jalnora.Security.API {
   public class reorganization : GXReorganization
   {
      public static void Main( )
      {
         new reorganization().execute();
      }

      public ArrayList execute( )
      {
         // Falls back to client.exe.config only when no config file name has been set yet.
         if ( Config.ConfigFileName.Length == 0 )
            Config.ConfigFileName = "client.exe.config";
         try
         {
            new reorg().execute();
            NotifyEnd();
         }
         catch ( Exception e )
         {
            if ( IsBadImageFormatException(e) )
               throw;
            NotifyError();
            AddMsg(e.Message, null);
         }
         return ReorgLog;
      }

      public override void ExecForm()
      {
         execute();
      }
   }
}
