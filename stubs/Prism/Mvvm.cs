// Stand-in for Prism (Prism.Core / Prism.Forms), which NuGet does not serve here: a small working
// replacement of the MVVM base class, the commands and the navigation contracts CarRadar calls.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
            OnPropertyChanged(propertyName);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);

        /// <summary>
        /// Re-raises CanExecuteChanged whenever the property the expression names changes, on each
        /// object of a path such as () =&gt; A.B (a new A is followed too).
        /// </summary>
        protected void Observe(LambdaExpression propertyExpression)
        {
            var path = new List<MemberExpression>();
            for (var member = propertyExpression.Body as MemberExpression; member != null; member = member.Expression as MemberExpression)
                path.Insert(0, member);
            Watch(path, 0);
        }

        private void Watch(List<MemberExpression> path, int index)
        {
            var owner = Expression.Lambda(path[index].Expression).Compile().DynamicInvoke() as INotifyPropertyChanged;
            if (owner == null) return;
            owner.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName != path[index].Member.Name) return;
                if (index + 1 < path.Count) Watch(path, index + 1);
                RaiseCanExecuteChanged();
            };
            if (index + 1 < path.Count) Watch(path, index + 1);
        }
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// Unlike Prism's DelegateCommand, whose constructor throws ArgumentNullException for a
        /// null execute or canExecute delegate, this stub accepts a null execute and turns a null
        /// canExecute into one that always returns true.
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute ?? (() => true);
        }

        public override bool CanExecute(object parameter) => _canExecute();

        public override void Execute(object parameter) => _execute();

        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            Observe(propertyExpression);
            return this;
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute) => _execute = execute;

        public override bool CanExecute(object parameter) => true;

        public override void Execute(object parameter) => _execute((T)parameter);
    }
}

namespace Prism.Navigation
{
    /// <summary>
    /// A plain dictionary in this stub; Prism's NavigationParameters can also parse a query string.
    /// </summary>
    public class NavigationParameters : Dictionary<string, object>
    {
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(NavigationParameters parameters);

        void OnNavigatedTo(NavigationParameters parameters);
    }

    public interface INavigationService
    {
        Task NavigateAsync(string name);
    }
}

namespace Prism.Services
{
    /// <summary>
    /// Has no members in this stub, unlike Prism's, which declares DisplayAlertAsync and
    /// DisplayActionSheetAsync.
    /// </summary>
    public interface IPageDialogService
    {
    }
}
