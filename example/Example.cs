// Plays the Delphi program that uses KNmRhecaBD.KNmRheca through COM: usage Example.exe HOST PORT USER
using System;
using System.Text;
using KNmRhecaBD;
using Midas;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // One bridge object serves both interfaces: Kactus session calls go through
            // IAppServerComBridge and MIDAS provider calls go through IAppServer, so both share
            // the connection set by Set_Appserver.
            AppServerComBridge bridge = new AppServerComBridge();
            IAppServerComBridge kactus = bridge;
            IAppServer midas = bridge;
            // args[0] is the host and args[1] the port; with fewer than three arguments this line
            // or the login below throws IndexOutOfRangeException.
            kactus.Set_Appserver(args[0], args[1]);

            object datos;
            string error;
            int login = kactus.ProgramLogin(new object[] { args[2] }, out datos, out error);
            // A zero result means success, so the first element of the returned array is printed;
            // any other result prints the error text instead.
            Console.WriteLine("ProgramLogin: " + login + " " + (login == 0 ? ((object[])datos)[0] : error));
            if (login == 0)
            {
                kactus.AsignaEmpresa(new object[] { "EMPRESA01" });
                Console.WriteLine("BuscarFechaServidor: " + kactus.BuscarFechaServidor());

                int errores;
                object owner = "";
                object resultado = midas.AS_ApplyUpdates("dspEmpleados", Encoding.UTF8.GetBytes("empleados de " + args[2]), 0, out errores, ref owner);
                Console.WriteLine("AS_ApplyUpdates: " + errores + " errores, " + (resultado is DBNull ? "DBNull" : resultado));

                int registros;
                object parametros = DBNull.Value;
                object paquete = midas.AS_GetRecords("dspEmpleados", -1, out registros, 0, null, ref parametros, ref owner);
                // The cast assumes the packet comes back as a byte array, like the delta sent
                // above.
                Console.WriteLine("AS_GetRecords: " + registros + " paquete, " + Encoding.UTF8.GetString((byte[])paquete));

                string errorSQL;
                kactus.EjecutarSQL(new object[] { "SELECT NOMBRE FROM USUARIOS WHERE CODIGO = '" + args[2] + "'" }, out datos, out errorSQL);
                Console.WriteLine("EjecutarSQL: " + ((object[])datos)[0]);
            }
            bridge.Dispose();
        }
    }
}
