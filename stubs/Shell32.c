/* Stand-in for the Windows shell's SHChangeNotify (Shell32.dll), built off Windows into
   libShell32.so beside the program, where Mono finds it for "Shell32.dll". There is no shell to
   tell of a changed file association, so it does nothing. */
void SHChangeNotify(unsigned int eventId, unsigned int flags, void *item1, void *item2)
{
}
