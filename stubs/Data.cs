// Stand-in for the generated program's data access runtime, which cannot be had here: data stores,
// cursors and their definitions, run on PostgreSQL (standing in for DB2) through Npgsql. The given
// SQL stays as written; the text sent is adapted to PostgreSQL's dialect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using GeneXus.Application;
using GeneXus.Configuration;
using GeneXus.Data.ADO;
using GeneXus.Data.NTier;
using GeneXus.Data.NTier.ADO;
using Npgsql;
using NpgsqlTypes;

namespace GeneXus.Data
{
   public enum GXType { Int32, Int64, NChar, VarChar, DateTime }

   public interface IGxDataStore
   {
      GxSmartCacheProvider SmartCacheProvider { get; }
      NpgsqlTransaction Transaction { get; }
      void Commit();
      void Rollback();
      void Close();
   }

   public class GxSmartCacheProvider
   {
      public HashSet<string> Updated = new HashSet<string>();

      public void SetUpdated(string table)
      {
         Updated.Add(table);
      }
   }

   public interface IFieldGetter
   {
      string getString(int col, int length);
      string getLongVarchar(int col);
      bool wasNull(int col);
      DateTime getGXDateTime(int col);
      int getInt(int col);
      long getLong(int col);
   }

   public interface IFieldSetter
   {
      object[] Parameters { get; }
      void SetParameter(ParDef par, object value);
   }
}

namespace GeneXus.Data.ADO
{
   [Flags]
   public enum GxErrorMask { GX_NOMASK = 0, GX_MASKLOOPLOCK = 1 }

   public enum GxCacheFrequency { OFF }

   /// <summary>One connection, opened at first use, always with a transaction.</summary>
   public class GxDataStore : IGxDataStore
   {
      readonly string connectionString;
      NpgsqlConnection connection;
      NpgsqlTransaction transaction;

      public GxDataStore(string connectionString)
      {
         this.connectionString = connectionString;
      }

      public GxSmartCacheProvider SmartCacheProvider { get; } = new GxSmartCacheProvider();

      public NpgsqlTransaction Transaction
      {
         get
         {
            if (connection == null)
            {
               connection = new NpgsqlConnection(connectionString);
               connection.Open();
            }
            return transaction ??= connection.BeginTransaction();
         }
      }

      public void Commit()
      {
         transaction?.Commit();
         transaction = null;
      }

      public void Rollback()
      {
         transaction?.Rollback();
         transaction = null;
      }

      public void Close()
      {
         connection?.Close();
         connection = null;
         transaction = null;
      }
   }
}

namespace GeneXus.Data.NTier
{
   public static class DataStoreUtil
   {
      /// <summary>Makes a data store of each connection in the settings file.</summary>
      public static void LoadDataStores(IGxContext context)
      {
         string file = Path.Combine(AppContext.BaseDirectory, Config.ConfigFileName);
         foreach (XElement add in XDocument.Load(file).Descendants("add"))
         {
            string key = (string)add.Attribute("key");
            if (key.StartsWith("Connection-"))
               ((GxContext)context).DataStores[key.Substring("Connection-".Length)] = new GxDataStore((string)add.Attribute("value"));
         }
      }
   }

   public class ParDef
   {
      public ParDef(string name, GXType type, int length, int decimals)
      {
         Type = type;
      }

      public GXType Type;
      public bool Nullable { get; set; }
   }

   public class CursorDef
   {
      public string Statement;
      public object[] Parameters;

      /// <summary>A query; the flags, the fetch size and the cache frequency are not used here.</summary>
      public CursorDef(string name, string statement, bool flag1, GxErrorMask errorMask, bool flag2, IDataStoreHelper parent,
         object[] parameters, int fetchSize, GxCacheFrequency cacheFrequency, bool flag3, bool flag4)
         : this(name, statement, errorMask, parameters)
      {
      }

      public CursorDef(string name, string statement, GxErrorMask errorMask, object[] parameters)
      {
         Statement = statement;
         Parameters = parameters;
      }
   }

   public interface ICursor { }

   public abstract class Cursor : ICursor
   {
      public CursorDef Def;
      public int Status;

      protected Cursor(CursorDef def)
      {
         Def = def;
      }

      public abstract void Run(NpgsqlCommand command);
   }

   /// <summary>
   /// Reads all of its rows at once, so that other statements can run on the connection while
   /// the scan stays open.
   /// </summary>
   public class ForEachCursor : Cursor
   {
      public List<object[]> Rows = new List<object[]>();
      public int Position;

      public ForEachCursor(CursorDef def) : base(def) { }

      public override void Run(NpgsqlCommand command)
      {
         Rows.Clear();
         Position = -1;
         using NpgsqlDataReader reader = command.ExecuteReader();
         while (reader.Read())
         {
            object[] row = new object[reader.FieldCount];
            reader.GetValues(row);
            Rows.Add(row);
         }
      }

      /// <summary>Moves to the next row: status 0 on a row, 101 past the last.</summary>
      public bool Next()
      {
         Status = ++Position < Rows.Count ? 0 : 101;
         return Status == 0;
      }
   }

   /// <summary>Status 0, or 1 when a unique key is broken; the transaction stays usable then.</summary>
   public class UpdateCursor : Cursor
   {
      public UpdateCursor(CursorDef def) : base(def) { }

      public override void Run(NpgsqlCommand command)
      {
         command.Transaction.Save("gxcursor");
         try
         {
            command.ExecuteNonQuery();
            command.Transaction.Release("gxcursor");
            Status = 0;
         }
         catch (PostgresException e) when (e.SqlState == PostgresErrorCodes.UniqueViolation)
         {
            command.Transaction.Rollback("gxcursor");
            Status = 1;
         }
      }
   }

   public interface IDataStoreHelper
   {
      ICursor[] getCursors();
      void getResults(int cursor, IFieldGetter rslt, object[] buf);
      void setParameters(int cursor, IFieldSetter rslt, object[] parms);
   }

   public class DataStoreHelperBase
   {
      /// <summary>
      /// Binds parms to the cursor's ParDefs in order; a Nullable one takes the null flag and then
      /// the value, and a true flag binds NULL.
      /// </summary>
      public void setParameters(int cursor, IFieldSetter rslt, object[] parms)
      {
         int i = 0;
         foreach (ParDef par in rslt.Parameters)
         {
            bool isNull = par.Nullable && (bool)parms[i++];
            rslt.SetParameter(par, isNull ? null : parms[i]);
            i++;
         }
      }
   }

   public interface IDataStoreProvider
   {
      void execute(int cursor);
      void execute(int cursor, object[] parms);
      void readNext(int cursor);
      int getStatus(int cursor);
      void close(int cursor);
   }

   /// <summary>Runs a helper's cursors on the context's Default data store.</summary>
   public class DataStoreProvider : IDataStoreProvider
   {
      readonly IGxDataStore store;
      readonly IDataStoreHelper helper;
      readonly object[][] buffers;
      readonly ICursor[] cursors;

      public DataStoreProvider(IGxContext context, IDataStoreHelper helper, object[][] buffers)
      {
         store = context.GetDataStore("Default");
         this.helper = helper;
         this.buffers = buffers;
         cursors = helper.getCursors();
      }

      public void execute(int cursor)
      {
         execute(cursor, new object[0]);
      }

      /// <summary>Any failure but a broken unique key rolls the transaction back and is raised.</summary>
      public void execute(int cursor, object[] parms)
      {
         Cursor c = (Cursor)cursors[cursor];
         NpgsqlTransaction transaction = store.Transaction;
         using NpgsqlCommand command = new NpgsqlCommand(Adapt(c.Def.Statement), transaction.Connection, transaction);
         helper.setParameters(cursor, new FieldSetter(command, c.Def.Parameters), parms);
         try
         {
            c.Run(command);
         }
         catch
         {
            store.Rollback();
            throw;
         }
         if (c is ForEachCursor)
            readNext(cursor);
      }

      public void readNext(int cursor)
      {
         ForEachCursor c = (ForEachCursor)cursors[cursor];
         if (c.Next())
            helper.getResults(cursor, new FieldGetter(c.Rows[c.Position]), buffers[cursor]);
      }

      public int getStatus(int cursor) => ((Cursor)cursors[cursor]).Status;

      /// <summary>Lets the rows go; the last status stays readable.</summary>
      public void close(int cursor)
      {
         (cursors[cursor] as ForEachCursor)?.Rows.Clear();
      }

      /// <summary>PostgreSQL's dialect: $n markers, no FOR FETCH ONLY, FOR UPDATE without a column.</summary>
      static string Adapt(string statement)
      {
         int n = 0;
         statement = Regex.Replace(statement, @"\?", m => "$" + ++n);
         statement = statement.Replace("FOR FETCH ONLY", "");
         return Regex.Replace(statement, @"FOR UPDATE OF \w+", "FOR UPDATE");
      }
   }
}

namespace GeneXus.Data.NTier.ADO
{
   /// <summary>The current row of a scan, with 1-based columns.</summary>
   public class FieldGetter : IFieldGetter
   {
      readonly object[] row;

      public FieldGetter(object[] row)
      {
         this.row = row;
      }

      object Value(int col) => row[col - 1] is DBNull ? null : row[col - 1];

      public string getString(int col, int length) => (string)Value(col) ?? "";
      public string getLongVarchar(int col) => (string)Value(col) ?? "";
      public bool wasNull(int col) => Value(col) == null;
      public DateTime getGXDateTime(int col) => (DateTime?)Value(col) ?? DateTime.MinValue;
      public int getInt(int col) => Convert.ToInt32(Value(col));
      public long getLong(int col) => Convert.ToInt64(Value(col));
   }

   public class FieldSetter : IFieldSetter
   {
      readonly NpgsqlCommand command;

      public FieldSetter(NpgsqlCommand command, object[] parameters)
      {
         this.command = command;
         Parameters = parameters;
      }

      public object[] Parameters { get; }

      public void SetParameter(ParDef par, object value)
      {
         NpgsqlDbType type = par.Type switch
         {
            GXType.Int32 => NpgsqlDbType.Integer,
            GXType.Int64 => NpgsqlDbType.Bigint,
            GXType.NChar => NpgsqlDbType.Char,
            GXType.VarChar => NpgsqlDbType.Varchar,
            _ => NpgsqlDbType.Timestamp,
         };
         command.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = type, Value = value ?? DBNull.Value });
      }
   }
}
