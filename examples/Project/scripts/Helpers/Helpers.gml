/// @param {String} _name The name to greet
function makeGreeting(_name)
{
    var _text = "Hello, " + _name;
    var _text = _text + "!";
    var BadName = " Welcome.";
    return _text + BadName;
}
