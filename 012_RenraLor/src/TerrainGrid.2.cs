#region Using Statements
using AllaLin;
#endregion

namespace RenraLor
{
}
