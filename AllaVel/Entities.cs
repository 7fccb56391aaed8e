using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace AllaVel
{
    public class User
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DisplayName { get; set; }

        // HashPassword and CheckPassword must derive with the same settings.
        private const int HashIterations = 100000;
        private const int HashBytes = 32;

        /// <summary>
        /// The form a password is stored in: a random salt and the password's PBKDF2 (SHA-256)
        /// hash under it, both in base64 and joined by ':'.
        /// </summary>
        public static string HashPassword(string password)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, 16, HashIterations, HashAlgorithmName.SHA256))
            {
                return Convert.ToBase64String(pbkdf2.Salt) + ":" + Convert.ToBase64String(pbkdf2.GetBytes(HashBytes));
            }
        }

        /// <summary>
        /// Whether password hashes, under the stored salt, to the stored hash.
        /// </summary>
        public bool CheckPassword(string password)
        {
            string[] parts = Password.Split(':');
            if (parts.Length != 2) return false;
            byte[] stored = Convert.FromBase64String(parts[1]);
            byte[] hash;
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, Convert.FromBase64String(parts[0]), HashIterations, HashAlgorithmName.SHA256))
            {
                hash = pbkdf2.GetBytes(HashBytes);
            }
            int difference = hash.Length ^ stored.Length;
            for (int i = 0; i < hash.Length && i < stored.Length; i++) difference |= hash[i] ^ stored[i];
            return difference == 0;
        }
    }

    /// <summary>
    /// A key and value pair of application state, such as Constants.TUTORIAL_STATUS.
    /// </summary>
    public class Meta
    {
        public int Id { get; set; }
        public string MetaKey { get; set; }
        public string MetaValue { get; set; }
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
