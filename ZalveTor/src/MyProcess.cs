namespace ZalveTor
{
    /// <summary>
    /// One row of the attach dialog's process list; the list binds and sorts by ID.
    /// </summary>
    public class MyProcess
    {
        public MyProcess(string name, int id, string title)
        {
            Name = name;
            ID = id;
            Title = title;
        }

        public string Name { get; }

        public int ID { get; }

        public string Title { get; }
    }
}
