/*
 * Fills the redundant AppPrmName column of every gam.UserAppPrm row with the name held in
 * gam.AppPermission for the same RepId, AppId and AppPrmGUID. executePrivate scans UserAppPrm with
 * cursor 1 in full-key order; for each row it re-selects that row by its whole key with cursor 0,
 * which locks AppPrmName for update, reads the name through cursor 2 and writes it back with
 * cursor 3. Cursor indexes follow the def array, not the numbers in the cursor names. initialize
 * must run before executePrivate, and cleanup commits all updates once at the end.
 */
using System;
using GeneXus.Application;
using GeneXus.Procedure;
using GeneXus.Utils;
using GeneXus.Data;
using GeneXus.Data.ADO;
using GeneXus.Data.NTier;
using GeneXus.Data.NTier.ADO;
namespace Jalnora.Security.API
{
   public class userappprmloadredundancy : GXProcedure
   {
      /// <summary>
      /// Standalone instance with its own context and data stores; IsMain true makes cleanup close
      /// the connections.
      /// </summary>
      public userappprmloadredundancy( )
      {
         context = new GxContext( );
         DataStoreUtil.LoadDataStores( context);
         dsGAM = context.GetDataStore("GAM");
         dsDefault = context.GetDataStore("Default");
         IsMain = true;
         context.SetDefaultTheme("Modern");
      }

      /// <summary>
      /// Shares the caller's context; IsMain false leaves its connections open after cleanup.
      /// </summary>
      public userappprmloadredundancy( IGxContext context )
      {
         this.context = context;
         IsMain = false;
         dsGAM = context.GetDataStore("GAM");
         dsDefault = context.GetDataStore("Default");
      }

      public void release( )
      {
      }

      public void execute( )
      {
         initialize();
         executePrivate();
      }

      /// <summary>
      /// Runs a fresh, already initialized instance on a thread-pool thread with a context seeded
      /// from this one.
      /// </summary>
      public void executeSubmit( )
      {
         userappprmloadredundancy objuserappprmloadredundancy;
         objuserappprmloadredundancy = new userappprmloadredundancy();
         objuserappprmloadredundancy.context.SetSubmitInitialConfig(context);
         objuserappprmloadredundancy.initialize();
         System.Threading.ThreadPool.QueueUserWorkItem(PropagateCulture(new System.Threading.WaitCallback(executePrivateCatch)),objuserappprmloadredundancy);
      }

      /// <summary>
      /// A failure on the worker thread is written to the event log, then rethrown.
      /// </summary>
      private void executePrivateCatch(object stateInfo)
      {
         try
         {
            ((userappprmloadredundancy)stateInfo).executePrivate();
         }
         catch ( Exception e )
         {
            GXUtil.SaveToEventLog("GeneXus X Evolution 2 U5 HF", e);
            throw;
         }
      }

      void executePrivate( )
      {
         /* Using cursor USERAPPPRM3 */
         pr_default.execute(1);
         // Status 101 on cursor 1 ends the scan.
         while ( (pr_default.getStatus(1) != 101) )
         {
            // The scanned key values become the parameters of the locking re-select; once it finds
            // the row they are overwritten with the same columns read from the locked row.
            A1RepId = USERAPPPRM3_A1RepId[0];
            A286UserGUID = USERAPPPRM3_A286UserGUID[0];
            A131AppId = USERAPPPRM3_A131AppId[0];
            A596AppPrmGUID = USERAPPPRM3_A596AppPrmGUID[0];
            A1005UserAppPrmToken = USERAPPPRM3_A1005UserAppPrmToken[0];
            /* Using cursor USERAPPPRM2 */
            pr_default.execute(0, new Object[] {A1RepId, A286UserGUID, A131AppId, A596AppPrmGUID, A1005UserAppPrmToken});
            // If the row is no longer found by its full key, it gets no lookup and no update.
            if ( (pr_default.getStatus(0) != 101) )
            {
               A599AppPrmName = USERAPPPRM2_A599AppPrmName[0];
               A596AppPrmGUID = USERAPPPRM2_A596AppPrmGUID[0];
               A131AppId = USERAPPPRM2_A131AppId[0];
               A286UserGUID = USERAPPPRM2_A286UserGUID[0];
               A1RepId = USERAPPPRM2_A1RepId[0];
               A1005UserAppPrmToken = USERAPPPRM2_A1005UserAppPrmToken[0];
               /* Using cursor USERAPPPRM4 */
               pr_default.execute(2, new Object[] {A1RepId, A131AppId, A596AppPrmGUID});
               // The lookup by RepId, AppId and AppPrmGUID fills element 0 of this buffer, and
               // this is the name the update writes.
               A599AppPrmName = USERAPPPRM4_A599AppPrmName[0];
               /* Using cursor USERAPPPRM5 */
               pr_default.execute(3, new Object[] {A599AppPrmName, A1RepId, A286UserGUID, A131AppId, A596AppPrmGUID, A1005UserAppPrmToken});
               // The update takes the new name first, then the five key columns of its WHERE
               // clause; it is closed right after use so the next row can execute it again.
               pr_default.close(3);
               // Marks UserAppPrm as changed in the smart cache after each update.
               dsDefault.SmartCacheProvider.SetUpdated("UserAppPrm");
            }
            // Closing cursor 0 on each pass lets the next iteration re-execute it with the next
            // row's key.
            pr_default.close(0);
            pr_default.readNext(1);
         }
         // Cursor 2 is re-executed on each pass and only closed here, together with cursors 1 and
         // 0.
         pr_default.close(1);
         pr_default.close(0);
         pr_default.close(2);
         cleanup();
      }

      public override void cleanup( )
      {
         // Commits every update of the run here, after the scan.
         context.CommitDataStores("userappprmloadredundancy", pr_default);
         CloseOpenCursors();
         if ( IsMain )
         {
            context.CloseConnections();
         }
         ExitApp();
      }

      protected void CloseOpenCursors( )
      {
      }

      /// <summary>
      /// The four inner arrays given to pr_default are in cursor index order, each listing the
      /// one-element buffers getResults fills for that cursor; cursor 3, the update, has none.
      /// </summary>
      public override void initialize( )
      {
         USERAPPPRM3_A1RepId = new int[1] ;
         USERAPPPRM3_A286UserGUID = new string[] {""} ;
         USERAPPPRM3_A131AppId = new long[1] ;
         USERAPPPRM3_A596AppPrmGUID = new string[] {""} ;
         USERAPPPRM3_A1005UserAppPrmToken = new string[] {""} ;
         A286UserGUID = "";
         A596AppPrmGUID = "";
         A1005UserAppPrmToken = "";
         USERAPPPRM2_A599AppPrmName = new string[] {""} ;
         USERAPPPRM2_A596AppPrmGUID = new string[] {""} ;
         USERAPPPRM2_A131AppId = new long[1] ;
         USERAPPPRM2_A286UserGUID = new string[] {""} ;
         USERAPPPRM2_A1RepId = new int[1] ;
         USERAPPPRM2_A1005UserAppPrmToken = new string[] {""} ;
         A599AppPrmName = "";
         USERAPPPRM4_A599AppPrmName = new string[] {""} ;
         pr_default = new DataStoreProvider(context, new userappprmloadredundancy__default(),
            new Object[][] {
                new Object[] {
               USERAPPPRM2_A599AppPrmName, USERAPPPRM2_A596AppPrmGUID, USERAPPPRM2_A131AppId, USERAPPPRM2_A286UserGUID, USERAPPPRM2_A1RepId, USERAPPPRM2_A1005UserAppPrmToken
               }
               , new Object[] {
               USERAPPPRM3_A1RepId, USERAPPPRM3_A286UserGUID, USERAPPPRM3_A131AppId, USERAPPPRM3_A596AppPrmGUID, USERAPPPRM3_A1005UserAppPrmToken
               }
               , new Object[] {
               USERAPPPRM4_A599AppPrmName
               }
               , new Object[] {
               }
            }
         );
         context.Gx_err = 0;
      }

      private int A1RepId ;
      private long A131AppId ;
      private string A286UserGUID ;
      private string A596AppPrmGUID ;
      private string A1005UserAppPrmToken ;
      private string A599AppPrmName ;
      private IGxDataStore dsGAM ;
      private IGxDataStore dsDefault ;
      private IDataStoreProvider pr_default ;
      private int[] USERAPPPRM3_A1RepId ;
      private string[] USERAPPPRM3_A286UserGUID ;
      private long[] USERAPPPRM3_A131AppId ;
      private string[] USERAPPPRM3_A596AppPrmGUID ;
      private string[] USERAPPPRM3_A1005UserAppPrmToken ;
      private string[] USERAPPPRM2_A599AppPrmName ;
      private string[] USERAPPPRM2_A596AppPrmGUID ;
      private long[] USERAPPPRM2_A131AppId ;
      private string[] USERAPPPRM2_A286UserGUID ;
      private int[] USERAPPPRM2_A1RepId ;
      private string[] USERAPPPRM2_A1005UserAppPrmToken ;
      private string[] USERAPPPRM4_A599AppPrmName ;
   }

   public class userappprmloadredundancy__default : DataStoreHelperBase, IDataStoreHelper
   {
      public ICursor[] getCursors( )
      {
         cursorDefinitions();
         return new Cursor[] {
          new ForEachCursor(def[0])
         ,new ForEachCursor(def[1])
         ,new ForEachCursor(def[2])
         ,new UpdateCursor(def[3])
       };
    }

    /// <summary>
    /// Static, so the four definitions are built once and shared by every instance.
    /// </summary>
    private static CursorDef[] def;
    private void cursorDefinitions( )
    {
       if ( def == null )
       {
          Object[] prmUSERAPPPRM2;
          prmUSERAPPPRM2 = new Object[] {
          new ParDef("RepId",GXType.Int32,9,0) ,
          new ParDef("UserGUID",GXType.NChar,40,0) ,
          new ParDef("AppId",GXType.Int64,12,0) ,
          new ParDef("AppPrmGUID",GXType.NChar,40,0) ,
          new ParDef("UserAppPrmToken",GXType.NChar,254,0)
          };
          Object[] prmUSERAPPPRM3;
          prmUSERAPPPRM3 = new Object[] {
          };
          Object[] prmUSERAPPPRM4;
          prmUSERAPPPRM4 = new Object[] {
          new ParDef("RepId",GXType.Int32,9,0) ,
          new ParDef("AppId",GXType.Int64,12,0) ,
          new ParDef("AppPrmGUID",GXType.NChar,40,0)
          };
          Object[] prmUSERAPPPRM5;
          prmUSERAPPPRM5 = new Object[] {
          new ParDef("AppPrmName",GXType.NChar,254,0) ,
          new ParDef("RepId",GXType.Int32,9,0) ,
          new ParDef("UserGUID",GXType.NChar,40,0) ,
          new ParDef("AppId",GXType.Int64,12,0) ,
          new ParDef("AppPrmGUID",GXType.NChar,40,0) ,
          new ParDef("UserAppPrmToken",GXType.NChar,254,0)
          };
          // USERAPPPRM2 uses FOR UPDATE OF AppPrmName to lock the row being changed; USERAPPPRM3
          // has no WHERE and reads the whole table; USERAPPPRM4 is read-only; USERAPPPRM5 updates
          // by the full five-column key.
          def= new CursorDef[] {
              new CursorDef("USERAPPPRM2", "SELECT AppPrmName, AppPrmGUID, AppId, UserGUID, RepId, UserAppPrmToken FROM gam.UserAppPrm WHERE RepId = ? AND UserGUID = ? AND AppId = ? AND AppPrmGUID = ? AND UserAppPrmToken = ?  FOR UPDATE OF AppPrmName",true, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, true, this, prmUSERAPPPRM2,1, GxCacheFrequency.OFF ,true,false )
             ,new CursorDef("USERAPPPRM3", "SELECT RepId, UserGUID, AppId, AppPrmGUID, UserAppPrmToken FROM gam.UserAppPrm ORDER BY RepId, UserGUID, AppId, AppPrmGUID, UserAppPrmToken ",true, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, true, this, prmUSERAPPPRM3,1, GxCacheFrequency.OFF ,true,false )
             ,new CursorDef("USERAPPPRM4", "SELECT AppPrmName FROM gam.AppPermission WHERE RepId = ? AND AppId = ? AND AppPrmGUID = ?  FOR FETCH ONLY",false, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, true, this, prmUSERAPPPRM4,1, GxCacheFrequency.OFF ,true,false )
             ,new CursorDef("USERAPPPRM5", "UPDATE gam.UserAppPrm SET AppPrmName=?  WHERE RepId = ? AND UserGUID = ? AND AppId = ? AND AppPrmGUID = ? AND UserAppPrmToken = ?", GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK,prmUSERAPPPRM5)
          };
       }
    }

    public void getResults( int cursor ,
                            IFieldGetter rslt ,
                            Object[] buf )
    {
       switch ( cursor )
       {
             // Case 0 reads the six columns in USERAPPPRM2's select order, case 1 the five key
             // columns of USERAPPPRM3, and case 2 the single name; the lengths 254 and 40 match
             // the NChar sizes in the ParDefs.
             case 0 :
                ((string[]) buf[0])[0] = rslt.getString(1, 254);
                ((string[]) buf[1])[0] = rslt.getString(2, 40);
                ((long[]) buf[2])[0] = rslt.getLong(3);
                ((string[]) buf[3])[0] = rslt.getString(4, 40);
                ((int[]) buf[4])[0] = rslt.getInt(5);
                ((string[]) buf[5])[0] = rslt.getString(6, 254);
                break;
             case 1 :
                ((int[]) buf[0])[0] = rslt.getInt(1);
                ((string[]) buf[1])[0] = rslt.getString(2, 40);
                ((long[]) buf[2])[0] = rslt.getLong(3);
                ((string[]) buf[3])[0] = rslt.getString(4, 40);
                ((string[]) buf[4])[0] = rslt.getString(5, 254);
                break;
             case 2 :
                ((string[]) buf[0])[0] = rslt.getString(1, 254);
                break;
       }
    }

    void IDataStoreHelper.setParameters( int cursor ,
                             IFieldSetter rslt ,
                             Object[] parms )
    {
       base.setParameters(cursor, rslt, parms);
    }

 }

}
