// Stand-in for the .NET Framework's workflow runtime (System.Activities), which .NET 10 lacks:
// only what the plug-in's workflow activities and their host use. A workflow is one CodeActivity,
// run at once on the calling thread with the extensions the host gave it.
using System.Collections.Generic;
using System.Linq;

namespace System.Activities
{
    public abstract class Activity
    {
        internal abstract void Run(CodeActivityContext context);
    }

    public abstract class CodeActivity : Activity
    {
        protected abstract void Execute(CodeActivityContext context);

        internal override void Run(CodeActivityContext context) => Execute(context);
    }

    public sealed class CodeActivityContext
    {
        private readonly IEnumerable<object> extensions;

        internal CodeActivityContext(IEnumerable<object> extensions) => this.extensions = extensions;

        public T GetExtension<T>() where T : class => extensions.OfType<T>().FirstOrDefault();
    }

    public sealed class WorkflowInstanceExtensionManager
    {
        internal readonly List<object> Items = new List<object>();

        public void Add(object extension) => Items.Add(extension);
    }

    public sealed class WorkflowInvoker
    {
        private readonly Activity workflow;

        public WorkflowInvoker(Activity workflow) => this.workflow = workflow;

        public WorkflowInstanceExtensionManager Extensions { get; } = new WorkflowInstanceExtensionManager();

        public IDictionary<string, object> Invoke()
        {
            workflow.Run(new CodeActivityContext(Extensions.Items));
            return new Dictionary<string, object>();
        }
    }
}
