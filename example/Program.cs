// A point-of-sale program's part: connect, read the pump count, each pump's status and the last
// sale of pump 1, then close. Usage: Example [controller address, default 127.0.0.1]
using FusionClassInterop;

// Each query hands its results back through ref variables that are set to empty or zero
// beforehand, and the pump count gates the run: if GetPumpsCount fails, the connection is closed
// and the program exits with 1. The status loop and the last-sale read print whatever they get.
// Exit code 0 means the count was read.
FusionInterop fusion = new FusionInterop();
fusion.Connection(args.Length > 0 ? args[0] : "127.0.0.1");

int pumps = 0;
if (!fusion.GetPumpsCount(ref pumps))
{
    Console.WriteLine("No answer from the controller");
    fusion.Close();
    return 1;
}
Console.WriteLine("Pumps: " + pumps);

// The loop runs from 1 to the count, so a count of 0 prints no status lines.
for (int pump = 1; pump <= pumps; pump++)
{
    string status = string.Empty;
    string subStatus = string.Empty;
    fusion.PumpStatus(pump, ref status, ref subStatus);
    Console.WriteLine("Pump " + pump + ": " + status + " " + subStatus);
}

string saleId = string.Empty, volume = string.Empty, amount = string.Empty, ppu = string.Empty;
string type = string.Empty, date = string.Empty, time = string.Empty, preset = string.Empty;
string paymentType = string.Empty, paymentInfo = string.Empty;
int hose = 0, grade = 0, priceLevel = 0;
// Only a return of 1 prints the sale; any other value prints none.
if (fusion.GetLastSale(1, ref saleId, ref hose, ref grade, ref volume, ref amount, ref ppu, ref priceLevel,
                       ref type, ref date, ref time, ref preset, ref paymentType, ref paymentInfo) == 1)
{
    Console.WriteLine("Last sale of pump 1: sale " + saleId + ", hose " + hose + ", grade " + grade + ", " +
                      volume + " at " + ppu + " = " + amount + ", " + date + " " + time);
}
else
{
    Console.WriteLine("Last sale of pump 1: none");
}

fusion.Close();
return 0;
