/*
 * Each task-system member gets a process-wide sequence number, an identity key, a name and a
 * container link that cannot be changed once it is set to a non-null value. Condition, evaluator
 * and the conditional flags are all read through that container link, and they come back as null
 * or false when there is no container. UniqueName builds a dotted path by walking up the container
 * parents. VerifyParameterUsage lets a member's container condition check whether a parameter is
 * used, and Execute does nothing at this level.
 */
using System;
using System.Threading;
using ELROVAN.AutomationManager.ObjectModel.TaskSystem.Parameters;
using System.ComponentModel;

namespace ELROVAN.AutomationManager.ObjectModel.TaskSystem
{
    public abstract class AbstractTaskSystemMember :
        ITaskSystemMember
    {

        #region Properties

        /// <summary>
        /// This counter is shared by all instances. The first member constructed gets 300, the next
        /// gets 301, and so on.
        /// </summary>
        private static int _numberCounter = 300;
        private ParentAssociation _container;

        public int Number { get; private set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ITaskSystemMember DebugView { get { return this; } }

        /// <summary>
        /// Store the condition associated with the member
        /// </summary>
        public Conditions.Condition Condition
        {
            // IsConditional already requires a non-null Container, so Container.Condition is only
            // read when a container exists.
            get { return this.IsConditional ? this.Container.Condition : null; }
        } // Condition

        public Evaluators.Evaluator Evaluator
        {
            get { return this.Container != null ? this.Container.Evaluator : null; }
        } // Evaluator


        public bool IsConditional
        {
            get { return this.Container != null && this.Container.IsConditional; }
        } // IsConditional
        public bool HasEvaluator
        {
            get { return this.Container != null && this.Container.HasEvaluator; }
        } // HasEvaluator

        public Guid Key { get; set; }
        /// <summary>
        /// Store the name for the member
        /// </summary>
        public virtual string Name { get; set; }
        public virtual string Type { get { return this.GetType().Name.ToLower(); } }
        /// <summary>
        /// Store the reference to the instance can be containted by.
        /// All members may be contained by an instance that implements
        /// the ITaskSystemMember interface, including the main instance.
        /// </summary>
        public ParentAssociation Container
        {
            get { return this._container; }
            set
            {
                // Once a non-null container is stored, assigning a different one, including null,
                // throws. Assigning an equal value, or any value while the field is still null, is
                // accepted.
                if (this._container != null && !this._container.Equals(value))
                {
                    throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Instance '{0}' with key '{1}' cannot be reassigned to a new container", this.UniqueName, this.Key));
                }
                this._container = value;
            }
        }
        /// <summary>
        /// Store the unique name for the member:
        ///     <i>Job</i>.<i>Process</i>.<i>Task</i>.<i>Action</i>[<i>Message Id</i>]
        /// </summary>
        public string UniqueName
        {
            get
            {
                if (this.Container != null)
                {
                    // This recurses through each parent's UniqueName. For example, a member named
                    // "Copy" with number 305, under a parent whose UniqueName is "Job[300]", gives
                    // "Job[300].Copy[305]".
                    return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}.{1}[{2}]", this.Container.Parent.UniqueName, this.Name, this.Number);
                }
                return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}[{1}]", this.Name, this.Number);
            }
        }

        #endregion

        #region Constructors
        protected AbstractTaskSystemMember() :
            this(null, Guid.NewGuid(), string.Empty)
        {
            // This replaces the empty name passed down the constructor chain with the runtime type
            // name, so a default-constructed member is named after its concrete class.
            this.Name = this.GetType().Name;

        } // AbstractTaskSystemMember

        protected AbstractTaskSystemMember(string name) :
            this(null, Guid.NewGuid(), name)
        { }

        protected AbstractTaskSystemMember(Guid key, string name) :
            this(null, key, name)
        { }

        protected AbstractTaskSystemMember(ParentAssociation container, Guid key, string name)
        {

            // The number is taken before anything else is set. Because _container is still null at
            // this point, the Container setter below accepts whatever container is passed.
            this.Number = _numberCounter++;
            // Store the instance name
            this.Name = name;
            // Store the database iteration
            this.Key = key;
            // store the parent container
            this.Container = container;

        } // AbstractTaskSystemMember
        #endregion

        #region Access Methods
        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}[{1}] Key: {2}", this.GetType().Name, this.UniqueName, this.Key);
        } // ToString

        #endregion

        #region Virtual Methods
        public virtual void VerifyParameterUsage(IParameter parameter)
        {

            if (parameter == null) throw new ArgumentNullException("parameter");

            // Only a conditional container's condition is asked. A member with no container just
            // validates the argument and returns.
            if (this.Container != null && this.Container.IsConditional)
            {
                this.Container.Condition.VerifyParameterUsage(parameter);
            }

        } // VerifyParameterUsage

        public virtual void Execute(CancellationTokenSource cancelSource)
        {

        } // Execute

        #endregion


    } // AbstractTaskSystemMember
} // ELROVAN.AutomationManager.ObjectModel.TaskSystem
