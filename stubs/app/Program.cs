// Stand-in for the app that the launcher installs and starts: it appends the arguments it got to
// args.txt beside itself, so that the hand-over of the setup link can be seen. Nothing more.
System.IO.File.AppendAllText(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "args.txt"), string.Join(" ", args) + "\n");
