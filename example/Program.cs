//The start: builds the demo scene and runs it, a line of standard input a step (see README)
DemoScene scene = DemoScene.Build();
string line;
while ((line = System.Console.ReadLine()) != null)
{
    System.Console.WriteLine(scene.Run(line));
}
