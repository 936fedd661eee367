// The files importing UniLinq call System.Linq's operators; UniLinq itself only keeps IGrouping and SortDirection.
global using System.Linq;
