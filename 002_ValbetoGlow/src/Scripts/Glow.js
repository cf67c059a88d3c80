/*
 * Valbeto.Glow client script: the functions that the Glow controls' startup scripts call.
 * Served through WebResource.axd after jQuery and YUI 2's yahoo-min.js.
 */

// The callback result script tests these names before CallbackManager; declared so that the
// test reaches CallbackManager when no other library defines them.
var Globalize, loadExternalStyleSheet;

var Valbeto = window.Valbeto || {};
Valbeto.Glow = Valbeto.Glow || {};

(function (Glow) {

	function addClass(element, name) {
		if (name && (' ' + element.className + ' ').indexOf(' ' + name + ' ') < 0)
			element.className = (element.className ? element.className + ' ' : '') + name;
	}

	function removeClass(element, name) {
		if (name)
			element.className = (' ' + element.className + ' ').replace(' ' + name + ' ', ' ').replace(/^\s+|\s+$/g, '');
	}

	function call(fn) {
		if (typeof fn == 'function')
			fn.apply(window, Array.prototype.slice.call(arguments, 1));
	}

	/// Runs fn once the page and its scripts are loaded. All of Glow's client parts are in this
	/// one file, so the dependencies named are loaded already.
	Glow.init = function (fn, dependencies) {
		if (document.readyState == 'complete')
			window.setTimeout(fn, 0);
		else
			window.addEventListener('load', function () { fn(); });
	};

	/// The editing box of an InlineEditor: hidden until a panel opens it.
	function Editor(element) {
		var self = this;
		this.element = element;
		this.text = document.getElementById(element.id + '_text');
		this.panel = null;
		document.getElementById(element.id + '_save').onclick = function () { if (self.panel) self.panel.save(); };
		document.getElementById(element.id + '_close').onclick = function () { if (self.panel) self.panel.close(); };
	}

	Editor.prototype.open = function (panel) {
		if (this.panel && this.panel != panel)
			this.panel.close();
		this.panel = panel;
		this.text.value = panel.element.innerHTML;

		var box = panel.element.getBoundingClientRect();
		var style = this.element.style;
		style.display = 'block';
		style.left = (box.left + window.pageXOffset) + 'px';
		style.top = (box.bottom + window.pageYOffset) + 'px';
		if (panel.sizeWithinWindow) {
			var width = this.element.offsetWidth, height = this.element.offsetHeight;
			var left = Math.max(0, Math.min(box.left, window.innerWidth - width));
			var top = Math.max(0, Math.min(box.bottom, window.innerHeight - height));
			style.left = (left + window.pageXOffset) + 'px';
			style.top = (top + window.pageYOffset) + 'px';
			style.maxWidth = window.innerWidth + 'px';
			style.maxHeight = window.innerHeight + 'px';
		}
		this.text.focus();
	};

	Editor.prototype.hide = function () {
		this.element.style.display = 'none';
		this.panel = null;
	};

	/// An InlineEditorPanel: opens its editor on a click (a double-click for
	/// DblClickInlineEditorPanel) and posts the saved text back in its hidden field.
	function Panel(element) {
		var self = this;
		this.element = element;
		this.trigger = 'click';
		this.editor = null;
		this.sizeWithinWindow = false;
		this.param = null;
		this.editingCssClass = '';
		for (var next = element.nextSibling; next; next = next.nextSibling) {
			if (next.nodeType == 1) {
				this.field = next.tagName == 'INPUT' ? next : next.getElementsByTagName('input')[0];
				break;
			}
		}
		element.addEventListener('click', function () { if (self.trigger == 'click') self.edit(); });
		element.addEventListener('dblclick', function () { if (self.trigger == 'dblclick') self.edit(); });
	}

	Panel.prototype.setEditor = function (editor) {
		this.editor = editor;
	};

	Panel.prototype.setInfo = function (onEdit, onSave, onClose) {
		this.onEdit = onEdit;
		this.onSave = onSave;
		this.onClose = onClose;
	};

	Panel.prototype.edit = function () {
		if (!this.editor)
			return;
		this.editor.open(this);
		addClass(this.element, this.editingCssClass);
		call(this.onEdit, this.element, this.element.innerHTML, this.param);
	};

	Panel.prototype.save = function () {
		var text = this.editor.text.value;
		this.field.value = 'saved|' + encodeURIComponent(text);
		call(this.onSave, this.element, text, this.param);
		this.field.form.submit();
	};

	Panel.prototype.close = function () {
		this.editor.hide();
		removeClass(this.element, this.editingCssClass);
		call(this.onClose, this.element, this.param);
	};

	/// The one client object for each element id: an Editor for an InlineEditor, else a Panel.
	Glow.Instances = {
		items: {},
		get: function (id) {
			if (!this.items[id]) {
				var element = document.getElementById(id);
				if (!element)
					return null;
				this.items[id] = / ?glow-inline-editor ?/.test(element.className) ? new Editor(element) : new Panel(element);
			}
			return this.items[id];
		}
	};

	/// DblClickInlineEditorPanel: the same editing, opened by a double-click.
	if (typeof YAHOO != 'undefined') {
		YAHOO.namespace('glow');
		YAHOO.glow.DblClickInlineEditorPanel = function (id, options) {
			var panel = Glow.Instances.get(id);
			var element = panel.element;
			panel.trigger = 'dblclick';
			panel.param = options.param;
			panel.editingCssClass = options.editingCssClass;
			panel.sizeWithinWindow = options.fitToWindow;
			panel.setEditor(Glow.Instances.get(options.editorId));
			panel.setInfo(options.onEditClientFunction, options.onSaveClientFunction, options.onCloseClientFunction);
			addClass(element, options.cssClass);
			if (options.title)
				element.title = options.title;
			element.addEventListener('mouseover', function () { addClass(element, options.hoverCssClass); });
			element.addEventListener('mouseout', function () { removeClass(element, options.hoverCssClass); });
			return panel;
		};
	}

})(Valbeto.Glow);

/// DropDownList: a box in place of the select that shows the selected item's HTML and opens a
/// list of the items' HTML; picking one sets the select's value and fires its change event.
var DropDownList = {
	create: function (options) {
		var select = document.getElementById(options.selectId);
		if (!select)
			return;

		var box = document.createElement('div');
		box.id = options.id;
		box.className = 'glow-dropdown';
		box.style.cssText = 'display:inline-block;position:relative;border:1px solid #999;padding:2px 20px 2px 4px;cursor:pointer;background:#fff;min-width:80px';
		var shown = document.createElement('div');
		box.appendChild(shown);
		var arrow = document.createElement('span');
		arrow.innerHTML = '&#9662;';
		arrow.style.cssText = 'position:absolute;right:4px;top:2px';
		box.appendChild(arrow);

		var list = document.createElement('div');
		list.className = 'glow-dropdown-list';
		list.style.cssText = 'display:none;position:absolute;left:0;top:100%;z-index:1000;border:1px solid #999;background:#fff;overflow:auto';
		if (options.selectListWidth && options.selectListWidth != '0')
			list.style.width = options.selectListWidth + 'px';
		if (options.selectListHeight && options.selectListHeight != '0')
			list.style.height = options.selectListHeight + 'px';

		function show() {
			var index = select.selectedIndex;
			if (index < 0)
				shown.innerHTML = '';
			else if (options.showHtmlWhenSelected)
				shown.innerHTML = options.items[index];
			else
				shown.textContent = select.options[index].text;
		}

		for (var i = 0; i < options.items.length; i++) {
			var item = document.createElement('div');
			item.className = 'glow-dropdown-item';
			item.style.cssText = 'padding:2px 4px';
			item.innerHTML = options.items[i];
			item.onmouseover = function () { this.style.background = '#def'; };
			item.onmouseout = function () { this.style.background = ''; };
			item.onclick = (function (index) {
				return function (e) {
					e.stopPropagation();
					list.style.display = 'none';
					select.selectedIndex = index;
					show();
					select.dispatchEvent(new Event('change', { bubbles: true }));
				};
			})(i);
			list.appendChild(item);
		}
		box.appendChild(list);

		box.onclick = function (e) {
			e.stopPropagation();
			list.style.display = list.style.display == 'none' ? 'block' : 'none';
		};
		document.addEventListener('click', function () { list.style.display = 'none'; });

		select.style.display = 'none';
		select.parentNode.insertBefore(box, select);
		show();
	}
};

/// CallbackManager support: the form a manager posts, the PostBackOptions object that its
/// GetCallbackEventReference creates, and the record of managers whose scripts ran.
var Valbeto_Glow = {
	Forms: {
		GetForm: function (managerId) {
			return { managerId: managerId, form: document.forms[0] };
		}
	},
	Scripts: {
		registered: {},
		Register: function (id) {
			this.registered[id] = true;
		}
	}
};

function PostBackOptions(form, eventTarget, argument, clientCallback, context, clientErrorCallback) {
	this.form = form;
	this.eventTarget = eventTarget;
	this.argument = argument;
	this.clientCallback = clientCallback;
	this.context = context;
	this.clientErrorCallback = clientErrorCallback;
}

// Setting CallbackManager, as GetCallbackEventReference's script does, sends the callback.
Object.defineProperty(PostBackOptions.prototype, 'CallbackManager', {
	get: function () { return this.callbackManager; },
	set: function (value) {
		this.callbackManager = value;
		if (value == 'Valbeto_CallbackManager_FormSupport')
			this.send();
	}
});

PostBackOptions.prototype.send = function () {
	var options = this;
	var manager = CallbackManager[this.form.managerId];
	var form = this.form.form;
	var data = [];
	for (var i = 0; i < form.elements.length; i++) {
		var field = form.elements[i];
		if (!field.name || field.disabled || field.name == '__EVENTTARGET' || field.name == '__EVENTARGUMENT' || /^(submit|button|reset|file|image)$/.test(field.type))
			continue;
		if ((field.type == 'checkbox' || field.type == 'radio') && !field.checked)
			continue;
		if (field.type == 'select-multiple') {
			for (var j = 0; j < field.options.length; j++)
				if (field.options[j].selected)
					data.push(encodeURIComponent(field.name) + '=' + encodeURIComponent(field.options[j].value));
			continue;
		}
		data.push(encodeURIComponent(field.name) + '=' + encodeURIComponent(field.value));
	}
	data.push(manager.prepareData() + encodeURIComponent(this.argument == null ? '' : this.argument));

	var request = new XMLHttpRequest();
	request.open('POST', form.action || window.location.href, true);
	request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
	request.onreadystatechange = function () {
		if (request.readyState != 4)
			return;
		if (request.status == 200) {
			manager.processData(request.responseText);
			if (typeof options.clientCallback == 'function')
				options.clientCallback(request.responseText, options.context);
		}
		else if (typeof options.clientErrorCallback == 'function')
			options.clientErrorCallback(request.status + ' ' + request.statusText, options.context);
	};
	request.send(data.join('&'));
};
