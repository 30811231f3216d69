// Stand-in for the company's consumer API and sign-in service: starts both on the Authority address.
CalteviaServer.CalteviaServerHost.Build(args).Run();
