/*
 * Checks the upgrade against the PostgreSQL database named by the Default connection in
 * client.exe.config. Each test reloads schema.sql and seeds three session log rows and two user
 * permissions. It then runs the whole reorganization or a single step, and reads the tables back
 * over its own short-lived connections. The expected rows check that null and empty details stay
 * apart, that each user gets its own permission's name, and that a second run fails with its error
 * in the log and exit code 1. Tests that run one step alone first build gam.GXA0191 themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using GeneXus.Application;
using GeneXus.Configuration;
using GeneXus.Data.NTier;
using Jalnora.Security.API;
using Npgsql;
using Xunit;

// The tests share the one stand-in database.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ReorgTests
{
   static readonly string Connection = XDocument.Load("client.exe.config").Descendants("add")
      .First(a => (string)a.Attribute("key") == "Connection-Default").Attribute("value").Value;

   /// <summary>
   /// Expected rows as SesLogGuid|SesLogDetail: a NULL detail reads as the word null, and an empty
   /// one as nothing after the bar, as in g2|.
   /// </summary>
   static readonly string[] Converted = { "g1|null", "g2|", "g3|text" };
   /// <summary>
   /// Expected rows as UserGUID|AppPrmName, with the padding of the CHAR(254) column trimmed.
   /// </summary>
   static readonly string[] Named = { "u1|Read", "u2|Write" };

   /// <summary>Each test starts from the pre-upgrade schema: details null, empty and text, two permissions.</summary>
   public ReorgTests()
   {
      Config.ConfigFileName = "client.exe.config";
      Exec(File.ReadAllText("schema.sql"));
      // g1 gets a real NULL through DBNull.Value, while g2 gets an empty string, so the two cases
      // stay distinct.
      foreach ((string guid, string detail) in new[] { ("g1", null), ("g2", ""), ("g3", "text") })
         Exec("INSERT INTO gam.SessionLog VALUES ($1, $2, $3, $4, $5, $6)", 1, "token", guid, new DateTime(2026, 1, 2, 3, 4, 5), "type", (object)detail ?? DBNull.Value);
      foreach ((string user, string guid, string name) in new[] { ("u1", "p1", "Read"), ("u2", "p2", "Write") })
      {
         // Both permissions share application 7 and differ only by GUID, so the loader must match
         // on the GUID to give u1 Read and u2 Write.
         Exec("INSERT INTO gam.AppPermission VALUES ($1, $2, $3, $4)", 1, 7L, guid, name);
         Exec("INSERT INTO gam.UserAppPrm VALUES ($1, $2, $3, $4, $5)", 1, user, 7L, guid, "token");
      }
   }

   static NpgsqlCommand Command(string sql, object[] values)
   {
      // Each command opens its own connection with no transaction, so seeded rows are committed at
      // once and the code under test can see them.
      NpgsqlConnection connection = new NpgsqlConnection(Connection);
      connection.Open();
      NpgsqlCommand command = new NpgsqlCommand(sql, connection);
      foreach (object value in values)
         command.Parameters.Add(new NpgsqlParameter { Value = value });
      return command;
   }

   static void Exec(string sql, params object[] values)
   {
      using NpgsqlCommand command = Command(sql, values);
      command.ExecuteNonQuery();
      // Disposing the command leaves its connection open, so the connection is closed here.
      command.Connection.Close();
   }

   /// <summary>Each row's columns joined by '|', trailing blanks trimmed.</summary>
   static string[] Rows(string sql, params object[] values)
   {
      using NpgsqlCommand command = Command(sql, values);
      List<string> rows = new List<string>();
      using (NpgsqlDataReader reader = command.ExecuteReader())
         while (reader.Read())
            rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? "null" : reader.GetValue(i).ToString().TrimEnd())));
      command.Connection.Close();
      return rows.ToArray();
   }

   static void CreateGxa0191()
   {
      // INCLUDING INDEXES copies the indexes as well as the columns, so a copied key that is
      // already present is rejected.
      Exec("CREATE TABLE gam.GXA0191 (LIKE gam.SessionLog INCLUDING INDEXES)");
   }

   [Fact]
   public void ReorganizationConvertsSessionLogAndLoadsPermissionNames()
   {
      Config.ConfigFileName = "";
      ArrayList log = new reorganization().execute();
      Assert.Empty(log);
      Assert.Equal(0, Environment.ExitCode);
      // pg_typeof proves the detail column was rebuilt as character varying and did not keep its
      // old type.
      Assert.Equal(Converted.Select(row => row + "|character varying"), Rows("SELECT SesLogGuid, SesLogDetail, pg_typeof(SesLogDetail)::text FROM gam.SessionLog ORDER BY 1"));
      // A NULL from to_regclass shows that gam.GXA0191 no longer exists after the rename, and the
      // named key shows that cursor 4 ran.
      Assert.Equal(new[] { "null|gam.sessionlog_pkey" }, Rows("SELECT to_regclass($1)::text, to_regclass($2)::text", "gam.gxa0191", "gam.sessionlog_pkey"));
      Assert.Equal(Named, Rows("SELECT UserGUID, AppPrmName FROM gam.UserAppPrm ORDER BY 1"));
   }

   [Fact]
   public void ReorganizationReturnsASecondRunsErrorInItsLog()
   {
      new reorganization().execute();
      ArrayList log = new reorganization().execute();
      int exitCode = Environment.ExitCode;
      // The exit code is reset so that later tests that expect 0 still pass.
      Environment.ExitCode = 0;
      Assert.Contains("already exists", (string)Assert.Single(log));
      Assert.Equal(1, exitCode);
   }

   [Fact]
   public void SessionLogConversionCopiesEveryRowKeepingNullAndEmptyApart()
   {
      CreateGxa0191();
      new sessionlogconversion().execute();
      Assert.Equal(Converted, Rows("SELECT SesLogGuid, SesLogDetail FROM gam.GXA0191 ORDER BY 1"));
   }

   [Fact]
   public void SessionLogConversionOnACallersContextReportsAKeyAlreadyThere()
   {
      CreateGxa0191();
      // g3 is placed in the table beforehand so that copying it breaks the key; the other two rows
      // must still be copied, and Gx_err must read 1.
      Exec("INSERT INTO gam.GXA0191 SELECT * FROM gam.SessionLog WHERE SesLogGuid = $1", "g3");
      GxContext context = new GxContext();
      DataStoreUtil.LoadDataStores(context);
      new sessionlogconversion(context).execute();
      context.CloseConnections();
      Assert.Equal(1, context.Gx_err);
      Assert.Equal(Converted, Rows("SELECT SesLogGuid, SesLogDetail FROM gam.GXA0191 ORDER BY 1"));
   }

   [Fact]
   public void UserAppPrmLoadRedundancyWritesEachRowsOwnPermissionName()
   {
      // Adds the column the same way reorg's first statement does, so the loader can run alone.
      Exec("ALTER TABLE gam.UserAppPrm ADD AppPrmName CHAR(254) NOT NULL DEFAULT ''");
      new userappprmloadredundancy().execute();
      Assert.Equal(Named, Rows("SELECT UserGUID, AppPrmName FROM gam.UserAppPrm ORDER BY 1"));
   }

   [Fact]
   public void ExecuteSubmitRunsTheStepInTheBackground()
   {
      CreateGxa0191();
      new sessionlogconversion().executeSubmit();
      // executeSubmit returns before the copy ends, so the test polls up to 100 times, 100 ms
      // apart, until all three rows are there.
      for (int i = 0; i < 100 && Rows("SELECT count(*) FROM gam.GXA0191")[0] != "3"; i++)
         Thread.Sleep(100);
      Assert.Equal(Converted, Rows("SELECT SesLogGuid, SesLogDetail FROM gam.GXA0191 ORDER BY 1"));
   }
}
