// Plays the client program: mono Example.exe <host> <port> <user> <password>
using System;
using KGnPaitmBD;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            KGnPaitm servidor = new KGnPaitm();
            // Points the client at host and port; calls made before this fail with COMException.
            servidor.Set_Appserver(args[0], args[1]);
            object datos;
            string error;
            // Returns 0 when the server accepts the user and password; any other value leaves the
            // reason in error.
            int resultado = servidor.ProgramLogin(new object[] { args[2], args[3] }, out datos, out error);
            Console.WriteLine("Login: " + resultado + (resultado == 0 ? " (aceptado)" : " (rechazado) " + error));
            Console.WriteLine("Fecha del servidor: " + servidor.BuscarFechaServidor());
            servidor.Dispose();
        }
    }
}
