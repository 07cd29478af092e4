/*
 * Runs five DDL statements and two data steps in a fixed order on the Default data store of one
 * context, then commits and closes the connections. The new column must exist before its loader
 * runs, and gam.GXA0191 must exist before the session log copy fills it. The old table is dropped
 * only after that copy, and the key is added only after the rename has given the new table the old
 * name. Each statement is run through pr_default by index, so the cursor order in reorg__default
 * must match the indexes used in executePrivate.
 */
using System;
using GeneXus.Application;
using GeneXus.Procedure;
using GeneXus.Data;
using GeneXus.Data.ADO;
using GeneXus.Data.NTier;
namespace Jalnora.Security.API
{
   /// <summary>
   /// The schema changes of this upgrade, on one context: AppPrmName added to gam.UserAppPrm and
   /// loaded, then gam.SessionLog rebuilt through gam.GXA0191 with a VARCHAR(16384) detail. Errors
   /// are not caught here: reorganization reports them.
   /// </summary>
   public class reorg : GXProcedure
   {
      public reorg( )
      {
         // The two steps below are given this same context, so they reach the data stores loaded
         // from the settings file here.
         context = new GxContext( );
         DataStoreUtil.LoadDataStores( context);
         // With IsMain set, cleanup closes the connections once the work is committed.
         IsMain = true;
         context.SetDefaultTheme("Modern");
      }

      public void execute( )
      {
         initialize();
         executePrivate();
      }

      void executePrivate( )
      {
         /* Using cursor USERAPPPRM1 */
         pr_default.execute(0);
         // Must follow cursor 0: the column's DEFAULT '' lets existing rows take the NOT NULL
         // column before this step writes the names.
         new userappprmloadredundancy(context).execute();
         /* Using cursor GXA01911 */
         pr_default.execute(1);
         // Fills gam.GXA0191 while gam.SessionLog still holds the rows, so it must run before
         // cursor 2 drops that table.
         new sessionlogconversion(context).execute();
         /* Using cursors SESSIONLOG1, GXA01912 and SESSIONLOG4 */
         pr_default.execute(2);
         pr_default.execute(3);
         pr_default.execute(4);
         cleanup();
      }

      public override void cleanup( )
      {
         // Commits every data store of the context, not only the one behind pr_default.
         context.CommitDataStores("reorg", pr_default);
         if ( IsMain )
         {
            context.CloseConnections();
         }
         ExitApp();
      }

      public override void initialize( )
      {
         // There is one empty buffer per cursor, five in all, because none of the update cursors
         // returns rows to fill.
         pr_default = new DataStoreProvider(context, new reorg__default(),
            new Object[][] {
                new Object[] {
               }
               , new Object[] {
               }
               , new Object[] {
               }
               , new Object[] {
               }
               , new Object[] {
               }
            }
         );
      }

      private IDataStoreProvider pr_default ;
   }

   public class reorg__default : DataStoreHelperBase, IDataStoreHelper
   {
      public ICursor[] getCursors( )
      {
         cursorDefinitions();
         return new Cursor[] {
          new UpdateCursor(def[0])
         ,new UpdateCursor(def[1])
         ,new UpdateCursor(def[2])
         ,new UpdateCursor(def[3])
         ,new UpdateCursor(def[4])
       };
    }

    private static CursorDef[] def;
    private void cursorDefinitions( )
    {
       // The definitions are static, so they are built once and shared by every reorg__default
       // instance.
       if ( def == null )
       {
          Object[] prmNone;
          prmNone = new Object[] {
          };
          // Column types follow the steps' parameters and fetches; the key follows their ORDER BY.
          def= new CursorDef[] {
              new CursorDef("USERAPPPRM1", "ALTER TABLE gam.UserAppPrm ADD AppPrmName CHAR(254) NOT NULL DEFAULT ''", GxErrorMask.GX_NOMASK,prmNone)
             ,new CursorDef("GXA01911", "CREATE TABLE gam.GXA0191 (RepId INTEGER NOT NULL, SesToken CHAR(120) NOT NULL, SesLogGuid CHAR(40) NOT NULL, SesLogDateTime TIMESTAMP NOT NULL, SesLogType CHAR(30) NOT NULL, SesLogDetail VARCHAR(16384))", GxErrorMask.GX_NOMASK,prmNone)
             ,new CursorDef("SESSIONLOG1", "DROP TABLE gam.SessionLog", GxErrorMask.GX_NOMASK,prmNone)
             ,new CursorDef("GXA01912", "ALTER TABLE gam.GXA0191 RENAME TO SessionLog", GxErrorMask.GX_NOMASK,prmNone)
             ,new CursorDef("SESSIONLOG4", "ALTER TABLE gam.SessionLog ADD PRIMARY KEY (RepId, SesToken, SesLogGuid)", GxErrorMask.GX_NOMASK,prmNone)
          };
       }
    }

    /// <summary>
    /// Left empty because only scans call it, and every cursor here is an UpdateCursor.
    /// </summary>
    public void getResults( int cursor ,
                            IFieldGetter rslt ,
                            Object[] buf )
    {
    }

    void IDataStoreHelper.setParameters( int cursor ,
                             IFieldSetter rslt ,
                             Object[] parms )
    {
       // Each cursor was defined with prmNone, which declares no parameters, so nothing is bound.
       base.setParameters(cursor, rslt, parms);
    }

 }

}
