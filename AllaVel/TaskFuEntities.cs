using System.Data.Entity;

namespace AllaVel
{
    /// <summary>
    /// The data model over the ScriptFooey database. It is database-first: the ScriptFooeyEntities
    /// connection names the embedded Model.csdl, Model.ssdl and Model.msl.
    /// </summary>
    public class TaskFuEntities : DbContext
    {
        public TaskFuEntities()
            : base("name=ScriptFooeyEntities")
        {
        }

        public virtual DbSet<User> Users { get; set; }
        public virtual DbSet<Meta> Metas { get; set; }
        public virtual DbSet<Tutorial> Tutorials { get; set; }
        public virtual DbSet<Project> Projects { get; set; }
        public virtual DbSet<Category> Categories { get; set; }
        public virtual DbSet<Task> Tasks { get; set; }
        public virtual DbSet<TaskTime> TaskTimes { get; set; }
    }
}
