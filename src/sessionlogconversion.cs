/*
 * Copies every row of gam.SessionLog into gam.GXA0191, one insert per source row, reading them in
 * RepId, SesToken, SesLogGuid order. initialize must run first: it allocates the one-element
 * buffer arrays and builds pr_default, which binds cursor 0 (the select) to those buffers and
 * cursor 1 (the insert) to none. executePrivate walks cursor 0, copies each fetched row into AV
 * variables, inserts them through cursor 1, then calls cleanup, which commits and, for a
 * standalone instance, closes connections. executeSubmit runs the same work on a thread-pool
 * thread with a fresh instance.
 */
using System;
using GeneXus.Application;
using GeneXus.Procedure;
using GeneXus.Resources;
using GeneXus.Utils;
using GeneXus.Data;
using GeneXus.Data.ADO;
using GeneXus.Data.NTier;
using GeneXus.Data.NTier.ADO;
namespace Jalnora.Security.API
{
   public class sessionlogconversion : GXProcedure
   {
      /// <summary>
      /// Standalone instance: it owns a new context and loads its data stores itself, and IsMain
      /// true makes cleanup close the connections at the end.
      /// </summary>
      public sessionlogconversion( )
      {
         context = new GxContext( );
         DataStoreUtil.LoadDataStores( context);
         dsGAM = context.GetDataStore("GAM");
         dsDefault = context.GetDataStore("Default");
         IsMain = true;
         context.SetDefaultTheme("Modern");
      }

      /// <summary>
      /// Shares the caller's context; IsMain false leaves the caller's connections open after
      /// cleanup.
      /// </summary>
      public sessionlogconversion( IGxContext context )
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
      /// The queued instance gets its own context seeded from this one through
      /// SetSubmitInitialConfig and is initialized here, so the worker thread only has to call
      /// executePrivate.
      /// </summary>
      public void executeSubmit( )
      {
         sessionlogconversion objsessionlogconversion;
         objsessionlogconversion = new sessionlogconversion();
         objsessionlogconversion.context.SetSubmitInitialConfig(context);
         objsessionlogconversion.initialize();
         System.Threading.ThreadPool.QueueUserWorkItem(PropagateCulture(new System.Threading.WaitCallback(executePrivateCatch)),objsessionlogconversion);
      }

      /// <summary>
      /// A failure on the worker thread is written to the event log before being rethrown.
      /// </summary>
      private void executePrivateCatch(object stateInfo)
      {
         try
         {
            ((sessionlogconversion)stateInfo).executePrivate();
         }
         catch ( Exception e )
         {
            GXUtil.SaveToEventLog("GeneXus X Evolution 2 U5 HF", e);
            throw;
         }
      }

      void executePrivate( )
      {
         /* Using cursor SESSIONLOG2 */
         pr_default.execute(0);
         // Status 101 on cursor 0 ends the loop; readNext at the bottom advances to the next
         // source row.
         while ( (pr_default.getStatus(0) != 101) )
         {
            A1121SesLogDetail = SESSIONLOG2_A1121SesLogDetail[0];
            A1122SesLogType = SESSIONLOG2_A1122SesLogType[0];
            A1120SesLogDateTime = SESSIONLOG2_A1120SesLogDateTime[0];
            A1114SesLogGuid = SESSIONLOG2_A1114SesLogGuid[0];
            A276SesToken = SESSIONLOG2_A276SesToken[0];
            A1RepId = SESSIONLOG2_A1RepId[0];
            AV2RepId = A1RepId;
            AV3SesToken = A276SesToken;
            AV4SesLogGuid = A1114SesLogGuid;
            AV5SesLogDateTime = A1120SesLogDateTime;
            AV6SesLogType = A1122SesLogType;
            // The null flag captured by getResults decides the insert's detail: an empty string
            // with nV7SesLogDetail true, or the fetched text with the flag false. The insert gets
            // seven values for six ParDefs, with nV7SesLogDetail just before the nullable detail.
            if ( SESSIONLOG2_n1121SesLogDetail[0] )
            {
               AV7SesLogDetail = "";
               nV7SesLogDetail = true;
            }
            else
            {
               AV7SesLogDetail = A1121SesLogDetail;
               nV7SesLogDetail = false;
            }
            /* Using cursor SESSIONLOG3 */
            pr_default.execute(1, new Object[] {AV2RepId, AV3SesToken, AV4SesLogGuid, AV5SesLogDateTime, AV6SesLogType, nV7SesLogDetail, AV7SesLogDetail});
            // Closing cursor 1 right after each insert lets it be executed again for the next row.
            pr_default.close(1);
            // Marks GXA0191 as changed in the smart cache after every insert.
            dsDefault.SmartCacheProvider.SetUpdated("GXA0191");
            // Status 1 from the insert sets Gx_err to 1 and the GXM_noupdate message; in both
            // branches the loop moves on, so Gx_err only reflects the last row inserted.
            if ( (pr_default.getStatus(1) == 1) )
            {
               context.Gx_err = 1;
               Gx_emsg = GXResourceManager.GetMessage("GXM_noupdate");
            }
            else
            {
               context.Gx_err = 0;
               Gx_emsg = "";
            }
            pr_default.readNext(0);
         }
         pr_default.close(0);
         cleanup();
      }

      /// <summary>
      /// Commits all inserts here, once, after the loop, then closes connections only for a
      /// standalone instance before ExitApp.
      /// </summary>
      public override void cleanup( )
      {
         context.CommitDataStores("sessionlogconversion", pr_default);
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
      /// Each buffer is a one-element array because fetched columns land in element 0; the order of
      /// the first inner array given to pr_default must match the buf indexes used in getResults.
      /// </summary>
      public override void initialize( )
      {
         SESSIONLOG2_A1121SesLogDetail = new string[] {""} ;
         SESSIONLOG2_n1121SesLogDetail = new bool[] {false} ;
         SESSIONLOG2_A1122SesLogType = new string[] {""} ;
         SESSIONLOG2_A1120SesLogDateTime = new DateTime[] {DateTime.MinValue} ;
         SESSIONLOG2_A1114SesLogGuid = new string[] {""} ;
         SESSIONLOG2_A276SesToken = new string[] {""} ;
         SESSIONLOG2_A1RepId = new int[1] ;
         A1121SesLogDetail = "";
         A1122SesLogType = "";
         A1120SesLogDateTime = DateTime.MinValue;
         A1114SesLogGuid = "";
         A276SesToken = "";
         AV3SesToken = "";
         AV4SesLogGuid = "";
         AV5SesLogDateTime = DateTime.MinValue;
         AV6SesLogType = "";
         AV7SesLogDetail = "";
         Gx_emsg = "";
         pr_default = new DataStoreProvider(context, new sessionlogconversion__default(),
            new Object[][] {
                new Object[] {
               SESSIONLOG2_A1121SesLogDetail, SESSIONLOG2_n1121SesLogDetail, SESSIONLOG2_A1122SesLogType, SESSIONLOG2_A1120SesLogDateTime, SESSIONLOG2_A1114SesLogGuid, SESSIONLOG2_A276SesToken, SESSIONLOG2_A1RepId
               }
               , new Object[] {
               }
            }
         );
         context.Gx_err = 0;
      }

      private int A1RepId ;
      private int AV2RepId ;
      private string A1122SesLogType ;
      private string A1114SesLogGuid ;
      private string A276SesToken ;
      private string AV3SesToken ;
      private string AV4SesLogGuid ;
      private string AV6SesLogType ;
      private string Gx_emsg ;
      private DateTime A1120SesLogDateTime ;
      private DateTime AV5SesLogDateTime ;
      private bool nV7SesLogDetail ;
      private string A1121SesLogDetail ;
      private string AV7SesLogDetail ;
      private IGxDataStore dsGAM ;
      private IGxDataStore dsDefault ;
      private IDataStoreProvider pr_default ;
      private string[] SESSIONLOG2_A1121SesLogDetail ;
      private bool[] SESSIONLOG2_n1121SesLogDetail ;
      private string[] SESSIONLOG2_A1122SesLogType ;
      private DateTime[] SESSIONLOG2_A1120SesLogDateTime ;
      private string[] SESSIONLOG2_A1114SesLogGuid ;
      private string[] SESSIONLOG2_A276SesToken ;
      private int[] SESSIONLOG2_A1RepId ;
   }

   /// <summary>
   /// Defines the two cursors in the index order executePrivate uses: 0 selects from SessionLog, 1
   /// inserts into GXA0191.
   /// </summary>
   public class sessionlogconversion__default : DataStoreHelperBase, IDataStoreHelper
   {
      public ICursor[] getCursors( )
      {
         cursorDefinitions();
         return new Cursor[] {
          new ForEachCursor(def[0])
         ,new UpdateCursor(def[1])
       };
    }

    /// <summary>
    /// Static, so the definitions are built on the first getCursors call and reused by every later
    /// instance.
    /// </summary>
    private static CursorDef[] def;
    private void cursorDefinitions( )
    {
       if ( def == null )
       {
          Object[] prmSESSIONLOG2;
          prmSESSIONLOG2 = new Object[] {
          };
          Object[] prmSESSIONLOG3;
          // The lengths 120, 40 and 30 match the getString lengths used when reading the same
          // columns in getResults; the detail is nullable and up to 16384 characters.
          prmSESSIONLOG3 = new Object[] {
          new ParDef("AV2RepId",GXType.Int32,9,0) ,
          new ParDef("AV3SesToken",GXType.NChar,120,0) ,
          new ParDef("AV4SesLogGuid",GXType.NChar,40,0) ,
          new ParDef("AV5SesLogDateTime",GXType.DateTime,10,5) ,
          new ParDef("AV6SesLogType",GXType.NChar,30,0) ,
          new ParDef("AV7SesLogDetail",GXType.VarChar,16384,0){Nullable=true}
          };
          def= new CursorDef[] {
              new CursorDef("SESSIONLOG2", "SELECT SesLogDetail, SesLogType, SesLogDateTime, SesLogGuid, SesToken, RepId FROM gam.SessionLog ORDER BY RepId, SesToken, SesLogGuid  FOR FETCH ONLY",false, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, true, this, prmSESSIONLOG2,100, GxCacheFrequency.OFF ,true,false )
             ,new CursorDef("SESSIONLOG3", "INSERT INTO gam.GXA0191(RepId, SesToken, SesLogGuid, SesLogDateTime, SesLogType, SesLogDetail) VALUES(?, ?, ?, ?, ?, ?)", GxErrorMask.GX_NOMASK,prmSESSIONLOG3)
          };
       }
    }

    public void getResults( int cursor ,
                            IFieldGetter rslt ,
                            Object[] buf )
    {
       switch ( cursor )
       {
             // Only cursor 0 returns rows; wasNull(1) is read right after column 1 so the detail's
             // null state reaches buf[1].
             case 0 :
                ((string[]) buf[0])[0] = rslt.getLongVarchar(1);
                ((bool[]) buf[1])[0] = rslt.wasNull(1);
                ((string[]) buf[2])[0] = rslt.getString(2, 30);
                ((DateTime[]) buf[3])[0] = rslt.getGXDateTime(3);
                ((string[]) buf[4])[0] = rslt.getString(4, 40);
                ((string[]) buf[5])[0] = rslt.getString(5, 120);
                ((int[]) buf[6])[0] = rslt.getInt(6);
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
