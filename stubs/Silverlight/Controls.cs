// Stand-in for Silverlight's System.Windows.Controls: controls keep what is set on them, child and
// item collections are lists, events are raised where Silverlight raises them for the calls the
// project makes; nothing is drawn or laid out.
using System;
using System.Collections.Generic;

namespace System.Windows.Controls {
}
