using System.Runtime.CompilerServices;

// The tests store a password on the dialog's path (Set_DB_PasswordInINI is internal).
[assembly: InternalsVisibleTo("Tests")]
