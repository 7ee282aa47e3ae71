// Stand-in for the MobileFax server (in-memory, for local runs and tests).
FaxServer.FaxServerApp.Create(args).Run();
