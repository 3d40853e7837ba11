using System;
using System.Collections.Generic;
using UnityEngine;

namespace JALMELIO.UI
{
    /// <summary>
    /// Owns the views of one screen: a stack of menus, a stack of dialogs above them, modals above
    /// the dialogs and popups above everything. A view is made from its prefab the first time it is
    /// asked for (a prefab listed on the screen, else one loaded from Resources by the view's type
    /// name), kept under its layer's container and reused while the view allows it.
    /// Covered dialogs and menus are deactivated; modals and popups stay shown under the top one.
    /// </summary>
    public abstract class BaseScreenController : MonoBehaviour
    {
        #region Screen observation

        private static readonly List<IScreenObserver> screenObservers = new List<IScreenObserver>();

        /// <summary>
        /// Registers an observer told each time a screen starts. Observers are singletons (the
        /// stores), so a new observer replaces an earlier one of the same type.
        /// </summary>
        public static void ObserveScreen(IScreenObserver observer)
        {
            if (observer == null)
            {
                return;
            }
            screenObservers.RemoveAll(existing => existing.GetType() == observer.GetType());
            screenObservers.Add(observer);
        }

        #endregion

        [Header("Layers")]
        public Transform menuContainer;
        public Transform dialogContainer;
        public Transform modalContainer;
        public Transform popupContainer;

        [Header("Views")]
        /// <summary>
        /// View prefabs wired on the screen; a view type not listed here is loaded from Resources
        /// under viewPrefabPath.
        /// </summary>
        public List<AbstractViewController> viewPrefabs = new List<AbstractViewController>();
        public string viewPrefabPath = "UI/";

        protected readonly List<AbstractMenuController> menuStack = new List<AbstractMenuController>();
        protected readonly List<AbstractDialogController> dialogStack = new List<AbstractDialogController>();
        protected readonly List<AbstractModalController> modalStack = new List<AbstractModalController>();
        protected readonly List<AbstractPopupController> popupStack = new List<AbstractPopupController>();

        private readonly Dictionary<Type, List<AbstractViewController>> viewInstances = new Dictionary<Type, List<AbstractViewController>>();
        private readonly List<Action> uiStackObservers = new List<Action>();

        #region Lifecycle

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
            // A copy is walked because an observer may register others while it is told.
            List<IScreenObserver> observers = new List<IScreenObserver>(screenObservers);
            foreach (IScreenObserver observer in observers)
            {
                observer.OnScreenStarted(this);
            }
        }

        protected virtual void OnDestroy()
        {
        }

        #endregion

        #region Stack queries

        public AbstractDialogController TopDialog
        {
            get { return Top(dialogStack); }
        }

        public AbstractModalController TopModal
        {
            get { return Top(modalStack); }
        }

        public AbstractMenuController TopMenu
        {
            get { return Top(menuStack); }
        }

        public AbstractPopupController TopPopup
        {
            get { return Top(popupStack); }
        }

        public int DialogCount
        {
            get
            {
                Prune(dialogStack);
                return dialogStack.Count;
            }
        }

        public int GetUIStackCount()
        {
            Prune(menuStack);
            Prune(dialogStack);
            Prune(modalStack);
            Prune(popupStack);
            return menuStack.Count + dialogStack.Count + modalStack.Count + popupStack.Count;
        }

        public bool IsMenuActive<T>() where T : AbstractMenuController
        {
            return TopMenu is T;
        }

        public bool HasMenu<T>() where T : AbstractMenuController
        {
            Prune(menuStack);
            return menuStack.Exists(menu => menu is T);
        }

        public void ObserveUIStack(Action callback)
        {
            if (callback != null && !uiStackObservers.Contains(callback))
            {
                uiStackObservers.Add(callback);
            }
        }

        public void RemoveUIStackObservation(Action callback)
        {
            uiStackObservers.Remove(callback);
        }

        protected virtual void OnUIStackChanged()
        {
            foreach (Action callback in new List<Action>(uiStackObservers))
            {
                callback();
            }
        }

        #endregion

        #region Dialogs

        public T ShowDialog<T>(params object[] args) where T : AbstractDialogController
        {
            args = args ?? new object[0];
            Prune(dialogStack);

            // An instance already on the stack that accepts these args is brought back to the top.
            T dialog = null;
            for (int i = dialogStack.Count - 1; i >= 0; i--)
            {
                T stacked = dialogStack[i] as T;
                if (stacked != null && stacked.GetType() == typeof(T) && stacked.CanReuse(args))
                {
                    dialog = stacked;
                    break;
                }
            }

            AbstractDialogController previous = TopDialog;
            if (dialog != null && dialog == previous)
            {
                dialog.Setup(args);
                dialog.OnShow();
                OnUIStackChanged();
                return dialog;
            }

            if (dialog != null)
            {
                // Taken from under the top: it leaves its place and is pushed again on top.
                dialogStack.Remove(dialog);
                dialog.OnPop();
            }
            else
            {
                dialog = GetIdleView<T>(dialogStack, DialogParent);
                if (dialog == null)
                {
                    return null;
                }
            }

            dialogStack.Add(dialog);

            if (previous != null)
            {
                AbstractDialogController covered = previous;
                covered.Cover(delegate
                {
                    covered.OnHide();
                    // The covered dialog may have been brought back while it animated out.
                    if (covered != null && TopDialog != covered)
                    {
                        covered.gameObject.SetActive(false);
                    }
                });
            }

            dialog.transform.SetAsLastSibling();
            // Set up before it is enabled: a dialog's OnEnable may take what Setup gave it.
            dialog.Setup(args);
            dialog.gameObject.SetActive(true);
            dialog.OnPush();
            dialog.OnShow();
            AbstractDialogController presented = dialog;
            dialog.Present(delegate { presented.OnPresent(); });
            OnUIStackChanged();
            return dialog;
        }

        public void HideDialog<T>() where T : AbstractDialogController
        {
            Prune(dialogStack);
            for (int i = dialogStack.Count - 1; i >= 0; i--)
            {
                if (dialogStack[i] is T)
                {
                    HideDialog(dialogStack[i]);
                    return;
                }
            }
        }

        /// <summary>
        /// Hides the top dialog.
        /// </summary>
        public void HideDialog()
        {
            AbstractDialogController top = TopDialog;
            if (top != null)
            {
                HideDialog(top);
            }
        }

        public void HideDialog(AbstractDialogController dialog)
        {
            Prune(dialogStack);
            int index = dialogStack.IndexOf(dialog);
            if (index < 0)
            {
                return;
            }
            bool wasTop = index == dialogStack.Count - 1;
            dialogStack.RemoveAt(index);

            if (wasTop)
            {
                dialog.Dismiss(delegate
                {
                    dialog.OnHide();
                    dialog.OnPop();
                    Retire(dialog, dialogStack);
                });

                AbstractDialogController revealed = TopDialog;
                if (revealed != null)
                {
                    revealed.gameObject.SetActive(true);
                    revealed.OnShow();
                    revealed.Reveal(delegate { revealed.OnReveal(); });
                }
            }
            else
            {
                // A covered dialog was hidden when it was covered; it only leaves the stack.
                dialog.OnPop();
                Retire(dialog, dialogStack);
            }
            OnUIStackChanged();
        }

        public void HideDialogs()
        {
            Prune(dialogStack);
            while (dialogStack.Count > 0)
            {
                AbstractDialogController dialog = dialogStack[dialogStack.Count - 1];
                dialogStack.RemoveAt(dialogStack.Count - 1);
                // Covered dialogs were hidden when covered; only a shown one is told now.
                if (dialog.gameObject.activeSelf)
                {
                    dialog.OnHide();
                }
                dialog.OnPop();
                Retire(dialog, dialogStack);
            }
            OnUIStackChanged();
        }

        protected virtual Transform DialogParent
        {
            get { return dialogContainer != null ? dialogContainer : transform; }
        }

        #endregion

        #region Modals

        public T ShowModal<T>(params object[] args) where T : AbstractModalController
        {
            args = args ?? new object[0];
            Prune(modalStack);

            T modal = null;
            foreach (AbstractModalController stacked in modalStack)
            {
                if (stacked.GetType() == typeof(T))
                {
                    modal = (T)stacked;
                    break;
                }
            }

            if (modal != null)
            {
                modalStack.Remove(modal);
            }
            else
            {
                modal = GetIdleView<T>(modalStack, ModalParent);
                if (modal == null)
                {
                    return null;
                }
            }

            modalStack.Add(modal);
            modal.transform.SetAsLastSibling();
            modal.gameObject.SetActive(true);
            modal.Setup(args);
            modal.OnShow();
            OnUIStackChanged();
            return modal;
        }

        /// <summary>
        /// Hides the top modal of type T unless it refuses through WillHide.
        /// </summary>
        public void HideModal<T>() where T : AbstractModalController
        {
            Prune(modalStack);
            for (int i = modalStack.Count - 1; i >= 0; i--)
            {
                if (modalStack[i] is T)
                {
                    HideModal(modalStack[i], false);
                    return;
                }
            }
        }

        public void HideModal(AbstractModalController modal, bool force)
        {
            if (modal == null || !modalStack.Contains(modal))
            {
                return;
            }
            if (!force && !modal.WillHide())
            {
                return;
            }
            modalStack.Remove(modal);
            modal.OnHide();
            Retire(modal, modalStack);
            OnUIStackChanged();
        }

        public void HideModals()
        {
            Prune(modalStack);
            while (modalStack.Count > 0)
            {
                HideModal(modalStack[modalStack.Count - 1], true);
            }
        }

        protected virtual Transform ModalParent
        {
            get { return modalContainer != null ? modalContainer : transform; }
        }

        #endregion

        #region Popups

        public T ShowPopup<T>(params object[] args) where T : AbstractPopupController
        {
            args = args ?? new object[0];
            Prune(popupStack);

            T popup = null;
            foreach (AbstractPopupController stacked in popupStack)
            {
                if (stacked.GetType() == typeof(T))
                {
                    popup = (T)stacked;
                    break;
                }
            }

            if (popup != null)
            {
                popupStack.Remove(popup);
            }
            else
            {
                popup = GetIdleView<T>(popupStack, PopupParent);
                if (popup == null)
                {
                    return null;
                }
            }

            popupStack.Add(popup);
            popup.transform.SetAsLastSibling();
            popup.gameObject.SetActive(true);
            popup.Setup(args);
            popup.OnShow();
            OnUIStackChanged();
            return popup;
        }

        public void HidePopup<T>() where T : AbstractPopupController
        {
            Prune(popupStack);
            for (int i = popupStack.Count - 1; i >= 0; i--)
            {
                if (popupStack[i] is T)
                {
                    HidePopup(popupStack[i]);
                    return;
                }
            }
        }

        /// <summary>
        /// Hides the top popup.
        /// </summary>
        public void HidePopup()
        {
            AbstractPopupController top = TopPopup;
            if (top != null)
            {
                HidePopup(top);
            }
        }

        public void HidePopup(AbstractPopupController popup)
        {
            if (popup == null || !popupStack.Remove(popup))
            {
                return;
            }
            popup.OnHide();
            Retire(popup, popupStack);
            OnUIStackChanged();
        }

        public void HidePopups()
        {
            Prune(popupStack);
            while (popupStack.Count > 0)
            {
                HidePopup(popupStack[popupStack.Count - 1]);
            }
        }

        protected virtual Transform PopupParent
        {
            get { return popupContainer != null ? popupContainer : transform; }
        }

        #endregion

        #region Menus

        /// <summary>
        /// A menu of the same group as the top menu replaces it; any other menu goes on top and
        /// hides the one below. A menu already on the stack is moved to the top.
        /// </summary>
        public T ShowMenu<T>(params object[] args) where T : AbstractMenuController
        {
            args = args ?? new object[0];
            Prune(menuStack);

            T menu = null;
            foreach (AbstractMenuController stacked in menuStack)
            {
                if (stacked.GetType() == typeof(T))
                {
                    menu = (T)stacked;
                    break;
                }
            }

            AbstractMenuController previous = TopMenu;
            if (menu != null && menu == previous)
            {
                menu.Setup(args);
                menu.OnShow();
                OnMenuStackChanged();
                OnUIStackChanged();
                return menu;
            }

            if (menu != null)
            {
                menuStack.Remove(menu);
            }
            else
            {
                menu = GetIdleView<T>(menuStack, MenuParent);
                if (menu == null)
                {
                    return null;
                }
            }

            if (previous != null)
            {
                previous.OnHide();
                if (previous.GetGroupTag() == menu.GetGroupTag())
                {
                    menuStack.Remove(previous);
                    previous.OnPop();
                    Retire(previous, menuStack);
                }
                else
                {
                    previous.gameObject.SetActive(false);
                }
            }

            menuStack.Add(menu);
            menu.transform.SetAsLastSibling();
            menu.gameObject.SetActive(true);
            menu.Setup(args);
            menu.OnPush();
            menu.OnShow();
            OnMenuStackChanged();
            OnUIStackChanged();
            return menu;
        }

        public void HideMenu<T>() where T : AbstractMenuController
        {
            Prune(menuStack);
            for (int i = menuStack.Count - 1; i >= 0; i--)
            {
                if (menuStack[i] is T)
                {
                    HideMenu(menuStack[i]);
                    return;
                }
            }
        }

        public void HideMenu(AbstractMenuController menu)
        {
            int index = menuStack.IndexOf(menu);
            if (index < 0)
            {
                return;
            }
            bool wasTop = index == menuStack.Count - 1;
            menuStack.RemoveAt(index);
            if (wasTop)
            {
                menu.OnHide();
            }
            menu.OnPop();
            Retire(menu, menuStack);

            if (wasTop)
            {
                AbstractMenuController revealed = TopMenu;
                if (revealed != null)
                {
                    revealed.gameObject.SetActive(true);
                    revealed.OnShow();
                }
            }
            OnMenuStackChanged();
            OnUIStackChanged();
        }

        public void HideMenus()
        {
            Prune(menuStack);
            while (menuStack.Count > 0)
            {
                AbstractMenuController menu = menuStack[menuStack.Count - 1];
                menuStack.RemoveAt(menuStack.Count - 1);
                if (menu.gameObject.activeSelf)
                {
                    menu.OnHide();
                }
                menu.OnPop();
                Retire(menu, menuStack);
            }
            OnMenuStackChanged();
            OnUIStackChanged();
        }

        /// <summary>
        /// Called after the menu stack changed, so a screen can follow the top menu's hud setup.
        /// </summary>
        protected virtual void OnMenuStackChanged()
        {
        }

        protected virtual Transform MenuParent
        {
            get { return menuContainer != null ? menuContainer : transform; }
        }

        #endregion

        /// <summary>
        /// Hides every popup, modal, dialog and menu, top layer first.
        /// </summary>
        public virtual void HideAll()
        {
            HidePopups();
            HideModals();
            HideDialogs();
            HideMenus();
        }

        #region Instances

        /// <summary>
        /// Returns an instance of T that is not on the given stack, made from the prefab if none is
        /// idle. The instance starts hidden under the given parent.
        /// </summary>
        protected T GetIdleView<T>(IEnumerable<AbstractViewController> stack, Transform parent) where T : AbstractViewController
        {
            List<AbstractViewController> instances = GetInstances(typeof(T));
            List<AbstractViewController> onStack = new List<AbstractViewController>(stack);
            foreach (AbstractViewController instance in instances)
            {
                if (!onStack.Contains(instance))
                {
                    return (T)instance;
                }
            }

            AbstractViewController prefab = GetViewPrefab(typeof(T));
            if (prefab == null)
            {
                Debug.LogError(string.Format("{0}: no prefab for view {1}", GetType().Name, typeof(T).Name));
                return null;
            }

            GameObject copy = Instantiate(prefab.gameObject, parent, false);
            copy.name = typeof(T).Name;
            T view = copy.GetComponent<T>();
            view.parentScreenController = this;
            copy.SetActive(false);
            instances.Add(view);
            return view;
        }

        /// <summary>
        /// The prefab of a view type: one listed on the screen, else Resources at viewPrefabPath +
        /// the type name.
        /// </summary>
        protected virtual AbstractViewController GetViewPrefab(Type type)
        {
            if (viewPrefabs != null)
            {
                foreach (AbstractViewController prefab in viewPrefabs)
                {
                    if (prefab != null && prefab.GetType() == type)
                    {
                        return prefab;
                    }
                }
            }

            UnityEngine.Object asset = Resources.Load(viewPrefabPath + type.Name, type);
            GameObject assetObject = asset as GameObject;
            if (assetObject != null)
            {
                return assetObject.GetComponent(type) as AbstractViewController;
            }
            return asset as AbstractViewController;
        }

        private List<AbstractViewController> GetInstances(Type type)
        {
            List<AbstractViewController> instances;
            if (!viewInstances.TryGetValue(type, out instances))
            {
                instances = new List<AbstractViewController>();
                viewInstances[type] = instances;
            }
            // Views destroyed from outside (a scene change, a view clearing itself) are dropped.
            instances.RemoveAll(instance => instance == null);
            return instances;
        }

        /// <summary>
        /// Deactivates a view that left its stack; a second idle copy of the same type is
        /// destroyed so that only one waits for reuse.
        /// </summary>
        private void Retire<TView>(TView view, List<TView> stack) where TView : AbstractViewController
        {
            // A view shown again while it was being hidden (a hide callback opening the same
            // view) stays shown.
            if (view == null || stack.Contains(view))
            {
                return;
            }
            view.gameObject.SetActive(false);
            List<AbstractViewController> instances = GetInstances(view.GetType());
            foreach (AbstractViewController other in instances)
            {
                if (other != (AbstractViewController)view && !stack.Contains(other as TView))
                {
                    instances.Remove(view);
                    Destroy(view.gameObject);
                    return;
                }
            }
        }

        private static T Top<T>(List<T> stack) where T : AbstractViewController
        {
            Prune(stack);
            return stack.Count > 0 ? stack[stack.Count - 1] : null;
        }

        private static void Prune<T>(List<T> stack) where T : AbstractViewController
        {
            stack.RemoveAll(view => view == null);
        }

        #endregion
    }
}
