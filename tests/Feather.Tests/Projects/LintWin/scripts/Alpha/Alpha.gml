function alpha()
{
    var _x = 1;
    var _x = 2;
    var BadName = 3;
    return _x + BadName;
}
