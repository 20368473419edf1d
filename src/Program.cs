namespace BoardViewer { static class Program { static void Main(string[] args) { } } }
