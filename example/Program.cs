// Does the host's part: what a COM client does with KBiRhvco, against the app server it is given.
// Usage: mono Example.exe HOST PORT USER PASSWORD
namespace Example
{
  using System;
  using System.Data;
  using System.IO;
  using KBiRhvcoBD;
  
  public static class Program
  {
    public static int Main(string[] args)
    {
      // Everything below runs on the one client; leaving the using block disposes it.
      using (KBiRhvco server = new KBiRhvco())
      {
        server.Set_Appserver(args[0], args[1]);
        object login;
        string error;
        // Login counts as failed on a nonzero return code or on non-empty error text, because a
        // dropped link can give 0 with an error.
        if (server.ProgramLogin(new object[] { args[2], args[3] }, out login, out error) != 0 || error != "")
        {
          Console.WriteLine("login failed: " + error);
          return 1;
        }
        // The login out value must be an object array, or this cast throws.
        Console.WriteLine("logged in as: " + string.Join(", ", (object[])login));
        server.AsignaEmpresa(new object[] { "01" });
        string names = (string)server.AS_GetProviderNames();
        Console.WriteLine("providers: " + names.Replace("\n", ", "));
        // An empty name list still gives one element here, since splitting "" yields [""], so
        // provider becomes "".
        string provider = names.Split('\n')[0];
        int count;
        object param = DBNull.Value, owner = null;
        DataTable records = new DataTable();
        // Count -1 asks for all records, and the byte array returned must hold an XML DataTable
        // for ReadXml to load.
        records.ReadXml(new MemoryStream((byte[])server.AS_GetRecords(provider, -1, out count, 0, null, ref param, ref owner)));
        Console.WriteLine("records of " + provider + ": " + count);
        foreach (DataRow row in records.Rows)
        {
          Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
        }
        object rows;
        server.EjecutarSQL(new object[] { "SELECT codigo, ruta FROM programas" }, out rows, out error);
        Console.WriteLine("query rows:");
        // Each result row must arrive as an object array.
        foreach (object[] row in (object[])rows)
        {
          Console.WriteLine("  " + string.Join(" | ", row));
        }
        // The "s" format prints the sortable form yyyy-MM-ddTHH:mm:ss.
        Console.WriteLine("server date: " + server.BuscarFechaServidor().ToString("s"));
      }
      return 0;
    }
  }
}
