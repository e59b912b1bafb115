/*
 * Supplies property objects whose changes can be vetted and observed through an IPropertyDelegate.
 * DelegatedPropertyCreater is a PropertyCreater that builds one Delegated*Property per value kind,
 * each holding the delegate the creater was made with. Every overridden SetValue passes its new
 * value, its current value and the base setter to the shared static SetValue, so the
 * check-then-notify sequence lives in one place. The delegate can be replaced later through
 * propertyDelegate, and a null delegate makes SetValue behave like the base setter.
 */
using System;
using System.Collections.Generic;

namespace VELVEREN.Data {
    /// <summary>
    /// Only Creater constructs it, so every property it makes receives the one delegate given
    /// there, which may be null.
    /// </summary>
    public class DelegatedPropertyCreater : PropertyCreater {
        private IPropertyDelegate _dlg;
    
        private DelegatedPropertyCreater(IPropertyDelegate dlg) {
            _dlg = dlg;
        }

        public override Property CreateArrayProperty(Property[] value) {
            return new DelegatedArrayProperty(value, _dlg);
        }

        public override Property CreateArrayProperty(List<Property> value, bool copyNeeded) {
            return new DelegatedArrayProperty(value, copyNeeded, _dlg);
        }

        public override Property CreateBoolProperty(bool value) {
            return new DelegatedBoolProperty(value, _dlg);
        }

        public override Property CreateDataProperty(byte[] value, bool copyNeeded) {
            return new DelegatedDataProperty(value, copyNeeded, _dlg);
        }

        public override Property CreateDateProperty(DateTime value) {
            return new DelegatedDateProperty(value, _dlg);
        }

        public override Property CreateDictProperty(Dictionary<string, Property> value, bool copyNeeded) {
            return new DelegatedDictProperty(value, copyNeeded, _dlg);
        }
    
        public override Property CreateIntProperty(long value) {
            return new DelegatedIntProperty(value, _dlg);
        }

        public override Property CreateRealProperty(double value) {
            return new DelegatedRealProperty(value, _dlg);
        }

        public override Property CreateStringProperty(string value) {
            return new DelegatedStringProperty(value, _dlg);
        }

        /// <summary>
        /// The only public way to get a creater; by default it has no delegate.
        /// </summary>
        public static DelegatedPropertyCreater Creater(IPropertyDelegate dlg = null) {
            return new DelegatedPropertyCreater(dlg);
        }

        /// <summary>
        /// Shapes of the base setters, with and without the copyNeeded flag, so that base.SetValue
        /// can be passed in as a delegate.
        /// </summary>
        public delegate void Setter<T>(T value);

        public delegate void CopyNeededSetter<T>(T value, bool copyNeeded);

        /// <summary>
        /// With no delegate the setter runs at once. Otherwise PropertyShouldChange can veto the
        /// change, and then nothing is set, no notification goes out and prevValue is returned.
        /// When the change is allowed, the value is set first and PropertyDidChanged then receives
        /// the property with its old value. Example: an int property holding 3 that is set to 5
        /// asks about 5, stores 5, then reports 3.
        /// </summary>
        public static object SetValue<T>(Property property, T value, object prevValue, Setter<T> setter, IPropertyDelegate dlg) {
            var retVal = (object)value;
    
            if (dlg == null) {
                setter(value);
                return retVal;
            }
    
            if (!dlg.PropertyShouldChange(property, value)) {
                return prevValue;
            }
    
            setter(value);
            dlg.PropertyDidChanged(property, prevValue);
    
            return retVal;
        }
    
        /// <summary>
        /// Same sequence as the overload above, with copyNeeded passed to the setter unchanged.
        /// </summary>
        public static object SetValue<T>(Property property, T value, bool copyNeeded, object prevValue, CopyNeededSetter<T> setter, IPropertyDelegate dlg) {
            var retVal = (object)value;
    
            if (dlg == null) {
                setter(value, copyNeeded);
                return retVal;
            }
    
            if (!dlg.PropertyShouldChange(property, value)) {
                return prevValue;
            }
    
            setter(value, copyNeeded);
            dlg.PropertyDidChanged(property, prevValue);
    
            return retVal;
        }
    }

    /// <summary>
    /// The delegated subclasses below follow one pattern: the constructor stores the delegate after
    /// the base constructor runs, and SetValue hands the current value plus base.SetValue to the
    /// shared helper.
    /// </summary>
    public class DelegatedArrayProperty : ArrayProperty {
        private IPropertyDelegate _dlg;
    
        public DelegatedArrayProperty(Property[] value, IPropertyDelegate dlg)
        : base(value) {
            _dlg = dlg;
        }
    
        public DelegatedArrayProperty(List<Property> value, bool copyNeeded, IPropertyDelegate dlg)
        : base(value, copyNeeded) {
            _dlg = dlg;
        }

        /// <summary>
        /// Settable, so a delegate can be attached or replaced after creation; later SetValue calls
        /// use the new one.
        /// </summary>
        public override IPropertyDelegate propertyDelegate {
            get {
                return _dlg;
            }
            set {
                _dlg = value;
            }
        }

        public override void SetValue(Property[] value) {
            // A delegate made from base.SetValue calls the base implementation, not this override,
            // so the helper does not recurse back here; innerValue is read before the change and
            // is therefore the old value.
            DelegatedPropertyCreater.SetValue(this, value, innerValue, base.SetValue, _dlg);
        }

        public override void SetValue(List<Property> value, bool copyNeeded) {
            DelegatedPropertyCreater.SetValue(this, value, copyNeeded, innerValue, base.SetValue, _dlg);
        }
    }
    
    public class DelegatedBoolProperty : BoolProperty {
        private IPropertyDelegate _dlg;
    
        public DelegatedBoolProperty(bool value, IPropertyDelegate dlg)
        : base(value) {
            _dlg = dlg;
        }

        public override IPropertyDelegate propertyDelegate {
            get {
                return _dlg;
            }
            set {
                _dlg = value;
            }
        }

        public override void SetValue(bool value) {
            // boolValue is read before the call, so the delegate is told the previous value.
            DelegatedPropertyCreater.SetValue(this, value, boolValue, base.SetValue, _dlg);       
        }
    }
    
    public class DelegatedDataProperty : DataProperty {
        private IPropertyDelegate _dlg;
    
        public DelegatedDataProperty(byte[] value, bool copyNeeded, IPropertyDelegate dlg)
        : base(value, copyNeeded) {
            _dlg = dlg;
        }

        public override IPropertyDelegate propertyDelegate {
            get {
                return _dlg;
            }
            set {
                _dlg = value;
            }
        }

        public override void SetValue(byte[] value, bool copyNeeded) {
            // copyNeeded reaches the base setter only when the delegate allows the change.
            DelegatedPropertyCreater.SetValue(this, value, copyNeeded, innerValue, base.SetValue, _dlg);
        }
    }
    
    public class DelegatedDateProperty : DateProperty {
        private IPropertyDelegate _dlg;
    
        public DelegatedDateProperty(DateTime value, IPropertyDelegate dlg)
        : base(value) {
            _dlg = dlg;
        }

        public override IPropertyDelegate propertyDelegate {
            get {
                return _dlg;
            }
            set {
                _dlg = value;
            }
        }

        public override void SetValue(DateTime value) {
            DelegatedPropertyCreater.SetValue(this, value, dateValue, base.SetValue, _dlg);
        }
    }
    
    public class DelegatedDictProperty : DictProperty {
        private IPropertyDelegate _dlg;
    
        public DelegatedDictProperty(Dictionary<string, Property> value, bool copyNeeded, IPropertyDelegate dlg)
        : base(value, copyNeeded) {
            _dlg = dlg;
        }

        public override IPropertyDelegate propertyDelegate {
            get {
                return _dlg;
            }
            set {
                _dlg = value;
            }
        }

        public override void SetValue(Dictionary<string, Property> value, bool copyNeeded) {
            DelegatedPropertyCreater.SetValue(this, value, copyNeeded, innerValue, base.SetValue, _dlg);
        }
    }
    
    public class DelegatedIntProperty : IntProperty {
        private IPropertyDelegate _dlg;
    
        public DelegatedIntProperty(long value, IPropertyDelegate dlg)
        : base(value) {
            _dlg = dlg;
        }

        public override IPropertyDelegate propertyDelegate {
            get {
                return _dlg;
            }
            set {
                _dlg = value;
            }
        }

        public override void SetValue(long value) {
            DelegatedPropertyCreater.SetValue(this, value, intValue, base.SetValue, _dlg);      
        }
    }

    public class DelegatedRealProperty : RealProperty {
        private IPropertyDelegate _dlg;
    
        public DelegatedRealProperty(double value, IPropertyDelegate dlg)
        : base(value) {
            _dlg = dlg;
        }

        public override IPropertyDelegate propertyDelegate {
            get {
                return _dlg;
            }
            set {
                _dlg = value;
            }
        }

        public override void SetValue(double value) {
            DelegatedPropertyCreater.SetValue(this, value, realValue, base.SetValue, _dlg);       
        }
    }

    public class DelegatedStringProperty : StringProperty {
        private IPropertyDelegate _dlg;
    
        public DelegatedStringProperty(string value, IPropertyDelegate dlg)
        : base(value) {
            _dlg = dlg;
        }

        public override IPropertyDelegate propertyDelegate {
            get {
                return _dlg;
            }
            set {
                _dlg = value;
            }
        }

        public override void SetValue(string value) {
            DelegatedPropertyCreater.SetValue(this, value, stringValue, base.SetValue, _dlg);
        }
    }
}
