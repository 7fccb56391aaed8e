using System;
using System.Collections.Generic;

namespace AllaVel
{
    public class User
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// A key and value pair of application state, such as Constants.TUTORIAL_STATUS.
    /// </summary>
    public class Meta
    {
        public int Id { get; set; }
        public string MetaKey { get; set; }
        public string MetaVAlue { get; set; }
    }

    public class Tutorial
    {
        public int ID { get; set; }
        public string Text { get; set; }
        public string ActionText { get; set; }
        public Nullable<bool> IsCompleted { get; set; }
    }

    public class Project
    {
        public Project()
        {
            this.Tasks = new HashSet<Task>();
        }

        public int Id { get; set; }
        public string Name { get; set; }

        public virtual ICollection<Task> Tasks { get; set; }
    }

    public class Category
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// ParentTask and WaitingOnTask hold the Id of another task; a task without a project has no
    /// ProjectID.
    /// </summary>
    public class Task
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public Nullable<int> ProjectID { get; set; }
        public int CategoryID { get; set; }
        public bool IsComplete { get; set; }
        public Nullable<DateTime> LastAlerted { get; set; }
        public int userID { get; set; }
        public Nullable<int> ParentTask { get; set; }
        public Nullable<int> WaitingOnTask { get; set; }

        public virtual Category Category { get; set; }
        public virtual Project Project { get; set; }
    }

    public class TaskTime
    {
        public int Id { get; set; }
        public int TaskID { get; set; }
        public Nullable<DateTime> StartTime { get; set; }
        public Nullable<DateTime> EndTime { get; set; }

        public virtual Task Task { get; set; }
    }
}
