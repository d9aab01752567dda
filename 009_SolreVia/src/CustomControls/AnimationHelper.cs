/*
 * Runs a one-off DoubleAnimation on a dependency property of an element, starting from the
 * property's current value. When it ends, the final value is written back as a plain value and the
 * animation is removed, so the property keeps the target value with no clock still holding it.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace SolreVia.CustomControls
{
    public static class AnimationHelper
    {
        /// <summary>
        /// 开始动画
        /// </summary>
        /// <param name="animatableElement">依赖对象</param>
        /// <param name="dependencyProperty">依赖项属性</param>
        /// <param name="toValue">动画最终值</param>
        /// <param name="animationDurationSeconds">动画时长</param>
        public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, Double toValue, Double animationDurationSeconds)
        {
            StartAnimation(animatableElement, dependencyProperty, toValue, animationDurationSeconds, null);
        }

        /// <summary>
        /// 开始动画
        /// </summary>
        /// <param name="animatableElement">依赖对象</param>
        /// <param name="dependencyProperty">依赖项属性</param>
        /// <param name="toValue">动画最终值</param>
        /// <param name="animationDurationSeconds">动画时长</param>
        /// <param name="completedEvent">动画完成的委托</param>
        public static void StartAnimation(UIElement animatableElement, DependencyProperty dependencyProperty, Double toValue, Double animationDurationSeconds, EventHandler completedEvent)
        {
            //获取动画对象的初始值
            var fromvalue = (Double)animatableElement.GetValue(dependencyProperty);
            //初始化动画
            DoubleAnimation animation = new DoubleAnimation
            {
                From = fromvalue,
                To = toValue,
                Duration = TimeSpan.FromSeconds(animationDurationSeconds),
            };
            //当动画完成后执行
            animation.Completed += (sender, e) =>
            {
                //动画设置值到组件
                animatableElement.SetValue(dependencyProperty, animatableElement.GetValue(dependencyProperty));
                //停止动画
                CancelAnimation(animatableElement, dependencyProperty);
                //执行外部的完成事件方法
                if (completedEvent != null)
                {
                    // Runs after the end value has been stored and the animation removed, so the
                    // callback already sees the final value, for example Opacity at 0 after a fade
                    // from 1 to 0.
                    completedEvent(sender, e);
                }
            };
            // Frozen only after the Completed handler is attached, because a frozen timeline takes
            // no more handlers; the cast of the start value above also means the property must be
            // a Double or an InvalidCastException is thrown.
            animation.Freeze();
            //启动动画，应用于绑定的属性
            animatableElement.BeginAnimation(dependencyProperty, animation);
        }

        /// <summary>
        /// 取消动画
        /// </summary>
        /// <param name="animatableElement">依赖对象</param>
        /// <param name="dependencyProperty">依赖项属性</param>
        public static void CancelAnimation(UIElement animatableElement, DependencyProperty dependencyProperty)
        {
            // Passing null removes the animation and the property falls back to its base value,
            // which is why the Completed handler stores the animated value first.
            animatableElement.BeginAnimation(dependencyProperty, null);
        }
    }
}
