// Stand-in for the remote data service that KBiRhvco calls; the real one is a whole application
// server and is not rebuilt here. It hosts the contract IKBiRhvcoWCF over an in-memory SQLite
// database made at start from schema.sql, one service instance per session.
// Usage: mono KBiRhvcoServer.exe PORT   (runs until it is killed)
namespace KBiRhvcoServer
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.IO;
  using System.Linq;
  using System.ServiceModel;
  using System.Threading;
  using KBiRhvcoBD.ServiceReference;
  using Mono.Data.Sqlite;
  
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
  public class Service : IKBiRhvcoWCF
  {
    private static readonly string[] SystemTables = { "usuarios", "programas", "salidas", "rmt" };
    private static SqliteConnection db;
    private string user;
    private object company = "";
    
    public static void Main(string[] args)
    {
      db = new SqliteConnection("Data Source=:memory:");
      db.Open();
      Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
      ServiceHost host = new ServiceHost(typeof(Service));
      host.AddServiceEndpoint(typeof(IKBiRhvcoWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + args[0] + "/IKBiRhvcoWCF");
      host.Open();
      Console.WriteLine("listening on port " + args[0]);
      Thread.Sleep(Timeout.Infinite);
    }
    
    private static SqliteCommand Command(string sql, object[] values)
    {
      SqliteCommand cmd = db.CreateCommand();
      cmd.CommandText = sql;
      foreach (object value in values)
      {
        cmd.Parameters.Add(new SqliteParameter { Value = value });
      }
      return cmd;
    }
    
    private static int Execute(string sql, params object[] values)
    {
      lock (db)
      using (SqliteCommand cmd = Command(sql, values))
      {
        return cmd.ExecuteNonQuery();
      }
    }
    
    private static DataTable Query(string sql, params object[] values)
    {
      lock (db)
      using (SqliteCommand cmd = Command(sql, values))
      using (SqliteDataReader reader = cmd.ExecuteReader())
      {
        DataTable table = new DataTable();
        table.Load(reader);
        return table;
      }
    }
    
    private static string Quote(string name)
    {
      return "\"" + name.Replace("\"", "\"\"") + "\"";
    }
    
    /// <summary>The provider's rows as a data packet: the DataTable with its schema, in UTF-8.</summary>
    private static byte[] Packet(DataTable table, string provider)
    {
      table.TableName = provider;
      using (MemoryStream stream = new MemoryStream())
      {
        table.WriteXml(stream, XmlWriteMode.WriteSchema);
        return stream.ToArray();
      }
    }
    
    private static string[] ProviderNames()
    {
      return Query("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name").Rows.Cast<DataRow>()
        .Select(r => (string)r[0]).Except(SystemTables).ToArray();
    }
    
    private void CheckLogin()
    {
      if (this.user == null)
      {
        throw new FaultException("La sesion no ha iniciado: llame primero a ProgramLogin");
      }
    }
    
    private void CheckProvider(string ProviderName)
    {
      this.CheckLogin();
      if (!ProviderNames().Contains(ProviderName))
      {
        throw new FaultException("Proveedor desconocido: " + ProviderName);
      }
    }
    
    public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
      DataTable found = Query("SELECT usuario, nombre FROM usuarios WHERE usuario = ? AND clave = ?", pDataIN[0], pDataIN[1]);
      if (found.Rows.Count == 0)
      {
        pDataOUT = new object[0];
        pStError = "Usuario o clave incorrectos";
        return 1;
      }
      this.user = (string)found.Rows[0][0];
      pDataOUT = found.Rows[0].ItemArray;
      pStError = "";
      return 0;
    }
    
    public void AsignaEmpresa(object[] pDataIN)
    {
      this.CheckLogin();
      this.company = pDataIN[0];
    }
    
    public int Generic(object[] pDataIN, out object[] pDataOUT)
    {
      this.CheckLogin();
      pDataOUT = new object[] { this.user, this.company }.Concat(pDataIN).ToArray();
      return pDataIN.Length;
    }
    
    public DateTime BuscarFechaServidor()
    {
      this.CheckLogin();
      return DateTime.Now;
    }
    
    public void ActualizarSalidas(string pStCodProg)
    {
      this.CheckLogin();
      Execute("INSERT INTO salidas (programa, usuario, fecha) VALUES (?, ?, ?)", pStCodProg, this.user, DateTime.Now.ToString("s"));
    }
    
    public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
    {
      this.CheckLogin();
      pDataOUT = pArrPrograma.Select(code => Query("SELECT ruta FROM programas WHERE codigo = ?", code).Rows.Cast<DataRow>()
        .Select(r => (object)(r[0] + pStParams)).DefaultIfEmpty("").First()).ToArray();
    }
    
    public int GenerarRMT(object[] pDataIN)
    {
      this.CheckLogin();
      foreach (object item in pDataIN)
      {
        Execute("INSERT INTO rmt (usuario, dato) VALUES (?, ?)", this.user, item);
      }
      return pDataIN.Length;
    }
    
    public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
    {
      this.CheckLogin();
      pDataOUT = new object[0];
      pStError = "";
      try
      {
        lock (db)
        using (SqliteCommand cmd = Command((string)pDataIN[0], pDataIN.Skip(1).ToArray()))
        using (SqliteDataReader reader = cmd.ExecuteReader())
        {
          if (reader.FieldCount == 0)
          {
            return reader.RecordsAffected;
          }
          List<object> rows = new List<object>();
          while (reader.Read())
          {
            object[] row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
          }
          pDataOUT = rows.ToArray();
          return rows.Count;
        }
      }
      catch (SqliteException ex)
      {
        pStError = ex.Message;
        return -1;
      }
    }
    
    public object AS_GetProviderNames()
    {
      this.CheckLogin();
      return string.Join("\n", ProviderNames());
    }
    
    public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
    {
      this.CheckProvider(ProviderName);
      DataTable table = CommandText == "" ? Query("SELECT * FROM " + Quote(ProviderName)) : Query(CommandText, Params);
      while (Count > -1 && table.Rows.Count > Count)
      {
        table.Rows.RemoveAt(table.Rows.Count - 1);
      }
      RecsOut = table.Rows.Count;
      return Packet(table, ProviderName);
    }
    
    public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
    {
      this.CheckProvider(ProviderName);
      DataTable delta = new DataTable();
      delta.ReadXml(new MemoryStream((byte[])Delta));
      string columns = string.Join(", ", delta.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName)));
      string marks = string.Join(", ", delta.Columns.Cast<DataColumn>().Select(c => "?"));
      List<string> errors = new List<string>();
      foreach (DataRow row in delta.Rows)
      {
        try
        {
          Execute("INSERT OR REPLACE INTO " + Quote(ProviderName) + " (" + columns + ") VALUES (" + marks + ")", row.ItemArray);
        }
        catch (SqliteException ex)
        {
          errors.Add(ex.Message);
        }
      }
      ErrorCount = errors.Count;
      return errors.Count == 0 ? null : string.Join("\n", errors);
    }
    
    public object AS_GetParams(string ProviderName, ref object OwnerData)
    {
      this.CheckProvider(ProviderName);
      return string.Join("\n", Query("SELECT * FROM " + Quote(ProviderName) + " LIMIT 0").Columns.Cast<DataColumn>().Select(c => c.ColumnName));
    }
    
    public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
    {
      this.CheckProvider(ProviderName);
      string key = Query("SELECT * FROM " + Quote(ProviderName) + " LIMIT 0").Columns[0].ColumnName;
      return Packet(Query("SELECT * FROM " + Quote(ProviderName) + " WHERE " + Quote(key) + " = ?", Row), ProviderName);
    }
    
    public object AS_DataRequest(string ProviderName, object[] Data)
    {
      this.CheckProvider(ProviderName);
      return string.Join(",", Data);
    }
    
    public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
    {
      this.CheckProvider(ProviderName);
      Execute(CommandText);
    }
  }
}
