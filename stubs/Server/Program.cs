using QuavoRix.Stubs.Server;

BackEndStub.Build(args).Run();
