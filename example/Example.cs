// Plays the legacy caller's part, which creates KNmPcert through COM on its own machine:
// Example.exe <host> <port> <user> <password>
using System;
using System.Runtime.InteropServices;
using KNmPcertBD;

/// <summary>
/// Connects to the server named on the command line, then prints the results of a login, the
/// server's clock, one SQL call and a write and read-back on the "Empleados" provider.
/// </summary>
static class Example
{
    static void Main(string[] args)
    {
        var server = new KNmPcert();
        try
        {
            // A missing argument throws IndexOutOfRangeException, which the catch below does not
            // take, though the finally still disposes.
            server.Set_Appserver(args[0], args[1]);
            object dataOut;
            string error;
            // The result is only printed; the calls below run even when the login fails.
            int login = server.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
            Console.WriteLine("ProgramLogin: " + login + " " + Show(dataOut) + " " + error);
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());
            int sql = server.EjecutarSQL(new object[] { "SELECT NOM_EMPL FROM EMPLEADOS WHERE COD_EMPR = ?", 1 }, out dataOut, out error);
            Console.WriteLine("EjecutarSQL: " + sql + " " + Show(dataOut) + " " + error);
            // The same ownerData is passed by ref to both provider calls, so whatever the first
            // call writes back reaches the second.
            object ownerData = null;
            int errorCount, recsOut;
            object applied = server.AS_ApplyUpdates("Empleados", new object[] { "Ana", "Luis" }, -1, out errorCount, ref ownerData);
            // The tests expect DBNull from this call, so it is named instead of shown as an empty
            // string.
            Console.WriteLine("AS_ApplyUpdates: " + (applied is DBNull ? "DBNull" : Show(applied)) + ", " + errorCount + " errors");
            object parameters = DBNull.Value;
            object records = server.AS_GetRecords("Empleados", -1, out recsOut, 0, "", ref parameters, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + recsOut + " " + Show(records));
        }
        catch (COMException ex)
        {
            // Server faults reach this caller as COMException.
            Console.WriteLine("COMException: " + ex.Message);
        }
        finally
        {
            server.Dispose();
        }
    }

    /// <summary>
    /// Shows arrays in braces and recurses into nested ones, so {"a", {1, 2}} prints as "{a, {1,
    /// 2}}"; null prints as an empty string.
    /// </summary>
    static string Show(object value)
    {
        var items = value as object[];
        return items == null ? Convert.ToString(value) : "{" + string.Join(", ", Array.ConvertAll(items, Show)) + "}";
    }
}
