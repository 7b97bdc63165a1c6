// Does the host's part, as the Delphi client does through COM: logs in to the Kactus application server
// through KNmIcapo, then prints the server's date and the provider names.
// Arguments: host port user password
using System;
using KNmIcapoBD;

KNmIcapo appServer = new KNmIcapo();
appServer.Set_Appserver(args[0], args[1]);
object dataOut;
string error;
// ProgramLogin answers 0 with the text in error when the server can't be reached, so both tests
// are needed.
if (appServer.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error) == 1 || !string.IsNullOrEmpty(error))
{
    Console.WriteLine(error);
    return 1;
}
Console.WriteLine("Fecha del servidor: " + appServer.BuscarFechaServidor());
Console.WriteLine("Proveedores: " + string.Join(", ", (object[])appServer.AS_GetProviderNames()));
appServer.Dispose();
return 0;
