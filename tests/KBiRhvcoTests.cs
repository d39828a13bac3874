/*
 * Tests drive the KBiRhvco client against a server process that ServerProcess starts under mono on
 * a free loopback port. xUnit shares that process across the class through IClassFixture. Each
 * test connects with Set_Appserver on that port, and most first log in as admin with the Login
 * helper. Results are checked through returned values, through XML packets read into DataTables,
 * or through EjecutarSQL on the same client. The dropped-link test kills and restarts the shared
 * process, so it must leave a running server for the tests after it.
 */
namespace KBiRhvcoBD.Tests
{
  using System;
  using System.Data;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Net;
  using System.Net.Sockets;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using System.ServiceModel;
  using System.Threading;
  using System.Threading.Tasks;
  using Xunit;
  
  /// <summary>The stand-in server from stubs/, as its own process on a free local port.</summary>
  public class ServerProcess : IDisposable
  {
    public readonly string Port;
    private Process process;
    
    public ServerProcess()
    {
      // Binding port 0 lets the OS pick a free port, and the listener is stopped at once so the
      // server can bind that number.
      TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      this.Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
      listener.Stop();
      this.Start();
    }
    
    public void Start()
    {
      ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KBiRhvcoServer.exe") + " " + this.Port);
      info.UseShellExecute = false;
      info.RedirectStandardOutput = true;
      this.process = Process.Start(info);
      // The server prints its one line only after host.Open, so reading it makes Start wait until
      // the endpoint accepts connections.
      this.process.StandardOutput.ReadLine();
    }
    
    public void Dispose()
    {
      // WaitForExit makes sure the old process is gone before Start is called again on the same
      // port.
      this.process.Kill();
      this.process.WaitForExit();
    }
  }
  
  /// <summary>
  /// One ServerProcess is made for the whole class and disposed after its last test.
  /// </summary>
  public class KBiRhvcoTests : IClassFixture<ServerProcess>
  {
    private readonly ServerProcess server;
    
    public KBiRhvcoTests(ServerProcess server)
    {
      this.server = server;
    }
    
    /// <summary>
    /// No login happens here, so the server rejects any call but ProgramLogin through CheckLogin.
    /// </summary>
    private KBiRhvco Connect()
    {
      KBiRhvco client = new KBiRhvco();
      client.Set_Appserver("localhost", this.server.Port);
      return client;
    }
    
    private KBiRhvco Login()
    {
      KBiRhvco client = this.Connect();
      object dataOut;
      string error;
      Assert.Equal(0, client.ProgramLogin(new object[] { "admin", "secreto" }, out dataOut, out error));
      return client;
    }
    
    private static DataTable Table(object packet)
    {
      DataTable table = new DataTable();
      table.ReadXml(new MemoryStream((byte[])packet));
      return table;
    }
    
    /// <summary>
    /// The server trims rows only while Count &gt; -1, so -1 returns all rows and 1 keeps only the
    /// first.
    /// </summary>
    private static DataTable GetRecords(KBiRhvco client, string provider, int count, out int recsOut, ref object param)
    {
      object owner = null;
      return Table(client.AS_GetRecords(provider, count, out recsOut, 0, null, ref param, ref owner));
    }
    
    /// <summary>A delta packet with one row for the provider productos.</summary>
    private static byte[] Delta(string codigo, string descripcion)
    {
      // Naming the table after the provider gives the packet its table name, and the server writes
      // each row with INSERT OR REPLACE, so an existing codigo is overwritten.
      DataTable delta = new DataTable("productos");
      delta.Columns.Add("codigo");
      delta.Columns.Add("descripcion");
      delta.Rows.Add(codigo, descripcion);
      MemoryStream packet = new MemoryStream();
      delta.WriteXml(packet, XmlWriteMode.WriteSchema);
      return packet.ToArray();
    }
    
    /// <summary>
    /// Fails the test on any SQL error text; each returned element is one row as an object array.
    /// </summary>
    private static object[] Sql(KBiRhvco client, params object[] sql)
    {
      object rows;
      string error;
      client.EjecutarSQL(sql, out rows, out error);
      Assert.Equal("", error);
      return (object[])rows;
    }
    
    [Fact]
    public void ProgramLogin_GoodPairGivesTheName_WrongPairGivesTheErrorText()
    {
      using (KBiRhvco client = this.Connect())
      {
        object dataOut;
        string error;
        Assert.Equal(0, client.ProgramLogin(new object[] { "admin", "secreto" }, out dataOut, out error));
        // The out data is the row's ItemArray of usuario and nombre, so index 1 is the name.
        Assert.Equal("Administrador", ((object[])dataOut)[1]);
        // A pair with no matching row gives return code 1 and the server's fixed error text.
        Assert.Equal(1, client.ProgramLogin(new object[] { "admin", "mala" }, out dataOut, out error));
        Assert.Equal("Usuario o clave incorrectos", error);
      }
    }
    
    [Fact]
    public void ProviderReads_AnswerFromTheProvider()
    {
      using (KBiRhvco client = this.Login())
      {
        Assert.Contains("clientes", ((string)client.AS_GetProviderNames()).Split('\n'));
        int recsOut;
        object param = DBNull.Value;
        DataTable records = GetRecords(client, "clientes", 1, out recsOut, ref param);
        Assert.Equal(1, recsOut);
        Assert.Equal("Andes SA", records.Rows.Cast<DataRow>().Single()["nombre"]);
        Assert.Equal("", param);
        object owner = null;
        // The server gets the column names from a LIMIT 0 query and joins them with newlines.
        Assert.Equal("id\nnombre\nciudad", client.AS_GetParams("clientes", ref owner));
        // AS_RowRequest matches Row against the provider's first column, here id 2.
        Assert.Equal("Caribe Ltda", Table(client.AS_RowRequest("clientes", 2, 0, ref owner)).Rows[0]["nombre"]);
      }
    }
    
    [Fact]
    public void ProviderWrites_ShowInLaterReads()
    {
      using (KBiRhvco client = this.Login())
      {
        int errorCount;
        object owner = null;
        // The server returns null when no row fails, and the test expects the client to pass that
        // on as DBNull.Value.
        Assert.Equal(DBNull.Value, client.AS_ApplyUpdates("productos", Delta("P9", "Borrador"), 0, out errorCount, ref owner));
        int recsOut;
        object param = DBNull.Value;
        Assert.Contains("Borrador", GetRecords(client, "productos", -1, out recsOut, ref param).Rows.Cast<DataRow>().Select(r => r["descripcion"]));
        // The server runs CommandText as given and ignores the two ref values.
        client.AS_Execute("productos", "UPDATE productos SET descripcion = 'Goma' WHERE codigo = 'P2'", ref param, ref owner);
        Assert.Equal("Goma", ((object[])Sql(client, "SELECT descripcion FROM productos WHERE codigo = ?", "P2").Single())[0]);
      }
    }
    
    [Fact]
    public void DataRequest_Generic_AndTheCompanyItCarries()
    {
      using (KBiRhvco client = this.Login())
      {
        // The server joins the data items with commas.
        Assert.Equal("a,b", client.AS_DataRequest("clientes", new object[] { "a", "b" }));
        client.AsignaEmpresa(new object[] { "07" });
        object dataOut;
        // The server returns the input's length and prepends user and company to it, so count 1
        // and [admin, 07, ""] require DBNull.Value to reach it as a one-item array holding "".
        Assert.Equal(1, client.Generic(DBNull.Value, out dataOut));
        Assert.Equal(new object[] { "admin", "07", "" }, (object[])dataOut);
      }
    }
    
    [Fact]
    public void ServerDate_Exits_ProgramPaths_AndRmt()
    {
      using (KBiRhvco client = this.Login())
      {
        // A minute either side allows for the two clocks being read at different moments.
        Assert.InRange(client.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        client.ActualizarSalidas("NOM001");
        // ActualizarSalidas inserts a row of program code, logged-in user and time into salidas.
        Assert.NotEmpty(Sql(client, "SELECT * FROM salidas WHERE programa = ? AND usuario = ?", "NOM001", "admin"));
        object paths;
        client.BuscarPathProgramaArreglo(new object[] { "NOM001", "CON002" }, " -e", "A", "admin", out paths);
        // Each code's ruta gets pStParams appended, and a code with no row would give "".
        Assert.Equal(new object[] { "/kactus/nomina.exe -e", "/kactus/contabilidad.exe -e" }, (object[])paths);
        // One rmt row is inserted per item, and the return is the item count.
        Assert.Equal(2, client.GenerarRMT(new object[] { "r1", "r2" }));
      }
    }
    
    [Fact]
    public void EjecutarSQL_ReturnsRows_OrTheErrorText()
    {
      using (KBiRhvco client = this.Login())
      {
        Assert.Equal("Ana Torres", ((object[])Sql(client, "SELECT nombre FROM usuarios WHERE usuario = ?", "ana").Single())[0]);
        object rows;
        string error;
        // Text SQLite cannot parse makes EjecutarSQL return -1, with the SqliteException message
        // as the error.
        Assert.Equal(-1, client.EjecutarSQL(new object[] { "SELEC nada" }, out rows, out error));
        Assert.Contains("syntax error", error);
      }
    }
    
    [Fact]
    public void CallBeforeLogin_ThrowsCOMExceptionWithTheFaultReason()
    {
      using (KBiRhvco client = this.Connect())
      {
        // The check-login fault names ProgramLogin, and the test expects the client to rethrow it
        // as a COMException keeping that reason.
        Assert.Contains("ProgramLogin", Assert.Throws<COMException>(() => client.AS_GetProviderNames()).Message);
      }
    }
    
    [Fact]
    public void DroppedLink_LoginReportsIt_AndGetRecordsReconnects()
    {
      using (KBiRhvco client = this.Login())
      using (KBiRhvco other = this.Connect())
      {
        // The server takes the new connection first, so that what is lost is a link.
        Thread.Sleep(500);
        // Both clients still hold sessions when the process dies.
        this.server.Dispose();
        object dataOut;
        string error;
        // The lost link shows only in the error text, while the return code stays 0.
        Assert.Equal(0, other.ProgramLogin(new object[] { "admin", "secreto" }, out dataOut, out error));
        Assert.NotEqual("", error);
        // The new process rebuilds its database from schema.sql on the same port, so earlier
        // writes are gone.
        this.server.Start();
        int recsOut;
        object param = DBNull.Value;
        // The new process has no session and AS_GetRecords checks login, so this passes only if
        // the client reconnects and logs in again by itself.
        Assert.Equal(3, GetRecords(client, "clientes", -1, out recsOut, ref param).Rows.Count);
        // Writes that time out are reported, not sent again. The client holds the database for a few
        // seconds, so the two writes wait there past their one-second timeout. Sessions that time out
        // leave the stand-in's host unable to take new connections, so it is started again after.
        KBiRhvco sql = this.Login();
        KBiRhvco updates = this.Login();
        // Counting to thirty million holds the server's db lock long enough to block the two timed
        // calls.
        Task slow = Task.Run(() => Sql(client, "WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 30000000) SELECT count(*) FROM n"));
        // The pause lets the slow query take the lock first.
        Thread.Sleep(300);
        foreach (KBiRhvco timed in new[] { sql, updates })
        {
          // Reflection reads the client's private channel field com to set a one-second
          // OperationTimeout.
          object channel = typeof(KBiRhvco).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(timed);
          ((IContextChannel)channel).OperationTimeout = TimeSpan.FromSeconds(1);
        }
        object rows;
        // The test expects the timed-out insert to surface as a COMException.
        Assert.Throws<COMException>(() => sql.EjecutarSQL(new object[] { "INSERT INTO rmt VALUES ('admin', 'una vez')" }, out rows, out error));
        int errorCount;
        object owner = null;
        Assert.Throws<COMException>(() => updates.AS_ApplyUpdates("productos", Delta("P3", "Regla"), 0, out errorCount, ref owner));
        slow.Wait();
        // The late statement runs once the database is free.
        Thread.Sleep(1000);
        // Exactly one row proves the late insert ran once and was not sent again.
        Assert.Single(Sql(client, "SELECT * FROM rmt WHERE dato = 'una vez'"));
        this.server.Dispose();
        this.server.Start();
      }
    }
    
    [Fact]
    public void AfterDispose_CallsThrowCOMException()
    {
      KBiRhvco client = this.Login();
      client.Dispose();
      object dataOut;
      // The test expects any call on a disposed client to throw a COMException.
      Assert.Throws<COMException>(() => client.Generic(new object[] { "x" }, out dataOut));
    }
  }
}
